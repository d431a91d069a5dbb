/*
 * Grants a timed invincibility window after the owner takes real damage. ReactToDamage marks a
 * qualifying hit, and the damageable's damage event then opens the window if the hit did damage
 * and the owner still lives. While enabled, the reactor returns the full pending amount for its
 * own damageable. Update switches it off once InGameTime passes the end time, and listeners hear
 * both changes.
 */
using UnityEngine;

public class DR_TemporaryInvincible : DamageReactor {
	protected float invincibilityEndTime;
	protected bool shouldActivate;
    public float invincibilityTime = 2.0f;
	[Tooltip("Should the damages marked as continuous enable the invincibility?")]
	public bool activateWithContinuousDamage;

    public delegate void InvincibilityListeners(DR_TemporaryInvincible reactor);

    public InvincibilityListeners listeners;

	
	public override void AttachReactorToDamageable(Damageable damageable_) {
		if (damageable != null) {
			damageable.listenersDamage -= OnDamageReceived;
		}
		
		base.AttachReactorToDamageable(damageable_);
		
		shouldActivate = false;
		
		// The reactor starts disabled, because enabled is what marks the window as open.
		enabled = false;
		
		if (damageable != null) {
			damageable.listenersDamage += OnDamageReceived;
		}
	}
	
	public override int ReactToDamage(Damage damage, Damageable damageable_, int amountPending, Vector3 position, Vector3 damageDirection, float damageFactor) {
		
		if (enabled && damageable_ == damageable) {
			return amountPending;
		}
		
		// The |= keeps a mark from an earlier qualifying hit until OnDamageReceived clears it, so
		// a later continuous hit does not erase it.
		shouldActivate |= !damage.isContinuous || activateWithContinuousDamage;
		return BaseReactToDamage(damage, damageable_, amountPending, position, damageDirection, damageFactor);
	}
	
	public override int ReactToDamageFromProjectile(Damage damage, Damageable damageable, int amountPending, Vector3 position, Vector3 damageDirection, float damageFactor, Projectile projectile) {
		return ReactToDamage(damage, damageable, amountPending, position, damageDirection, damageFactor);
	}
	
	protected void OnDamageReceived(Damageable damaged, int amountPending, Vector3 position, Vector3 damageDirection) {
		if (shouldActivate && amountPending > 0 && !damaged.isDead) {
			ActivateInvincibility(invincibilityTime);
		}
		shouldActivate = false;
	}
	
	protected void Update () {
		if (invincibilityEndTime <= InGameTime.time) {
			enabled = false;
			
			if (listeners != null) {
				listeners(this);
			}
		}		
	}
	
	public void ActivateInvincibility (float time) {
		enabled = true;
		if (listeners != null) {
			listeners(this);
		}
        invincibilityEndTime = InGameTime.time + time;
    }
	
	public static void SetInvincibleForTime(Damageable damageable_, float time) {
		if (damageable_ == null) {
			return;
		}
		
		DR_TemporaryInvincible newReactor = damageable_.gameObject.AddComponent<DR_TemporaryInvincible>();
		
		if (!newReactor.autoAttachToDamageable) {
			newReactor.AttachReactorToDamageable(damageable_);
		}
		
		newReactor.ActivateInvincibility(time);
		
		// Destroying the component after the same time removes it from the damageable through the
		// base class's OnDestroy.
		Destroy(newReactor, time);
	}
	
}

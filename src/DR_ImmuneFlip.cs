/*
 * Gives the owner a chance to ignore hits while its move controller reports a flip. Each flip
 * start rolls once against avoidChance, and the result holds until the flip ends. While the roll
 * holds, every hit returns the full pending amount whatever its type; otherwise the base type
 * check decides.
 */
using UnityEngine;


public class DR_ImmuneFlip : DamageReactor {
	[Tooltip("Chances to avoid the hit")]
	public float avoidChance = 0.6f;
	public PlayerMoveController moveController;
	public Animator effectAnimator;
	protected bool isInvincible;

	protected override void OnDestroy() {
		if (moveController != null) {
			moveController.flipListeners -= OnFlipChanged;
		}
		
		base.OnDestroy();
	}
	
	public override void AttachReactorToDamageable(Damageable damageable_) {
		base.AttachReactorToDamageable(damageable_);
		
		// The old controller is unsubscribed before the new one is looked up, so reattaching does
		// not leave an earlier controller still calling this reactor.
		if (moveController != null) {
			moveController.flipListeners -= OnFlipChanged;
		}

        moveController = damageable_ != null ? damageable_.GetComponent<PlayerMoveController>() : null;

        if (moveController != null) {
			moveController.flipListeners += OnFlipChanged;
		}
	}
	
	protected void OnFlipChanged(PlayerMoveController moveController, bool isFlipping, bool wasFlipping) {
		if (isFlipping) {
			// Random.value lies between 0 and 1, so with avoidChance 0.6 about six flips in ten
			// grant immunity, and values at or below 0 never do.
			isInvincible = Random.value < avoidChance;
			
			if (isInvincible && effectAnimator != null) {
				effectAnimator.SetTrigger(HashedParameters.TR_GENERIC);
			}
		} else {
			isInvincible = false;
		}
	}
	
	public override int ReactToDamage(Damage damage, Damageable damageable_, int amountPending, Vector3 position, Vector3 damageDirection, float damageFactor) {
		if (isInvincible) {
			return amountPending;
		}
		
		return BaseReactToDamage(damage, damageable_, amountPending, position, damageDirection, damageFactor);
	}
	
	public override int ReactToDamageFromProjectile(Damage damage, Damageable damageable, int amountPending, Vector3 position, Vector3 damageDirection, float damageFactor, Projectile projectile) {
		return ReactToDamage(damage, damageable, amountPending, position, damageDirection, damageFactor);
	}
}

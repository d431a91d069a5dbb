/*
 * Base for components that intercept damage on a Damageable. Each reactor registers with one
 * damageable through AddReactor and RemoveReactor, and its React methods return an amount for the
 * given hit. By default a hit whose type equals defenseType, or any hit when defenseType is
 * Everything, returns the whole pending amount, and other hits return 0. Projectile hits go to
 * ReactToDamage unless a subclass overrides them.
 */
using UnityEngine;

public class DamageReactor : MonoBehaviour, IDamageReactor {
	public bool autoAttachToDamageable;
	[SerializeField] protected Damageable damageable;
	public DamageType defenseType = DamageType.None;
	
	// Use this for initialization
	void Start() {
		if(autoAttachToDamageable) {
			AutoAttachToDamageable();
		}
	}
	
	protected virtual void OnDestroy() {
		DetachReactor();
	}
	
	/**
	 * Performs automatic damageable fetching on start, through component searching
	 **/
	protected void AutoAttachToDamageable() {
		// The flag is cleared so that Start, or a caller checking it, does not attach a second
		// time.
		autoAttachToDamageable = false;
		if(damageable == null) {
			damageable = GetComponent<Damageable>();
		}
		// Falls back to the first Damageable anywhere under the root, which may belong to a
		// sibling object.
		if(damageable == null && transform != transform.root) {
			damageable = transform.root.GetComponentInChildren<Damageable>();
		}
		
		AttachReactorToDamageable(damageable);
	}
	
	public virtual void AttachReactorToDamageable(Damageable damageable_) {
		
		if(damageable != null) {
			damageable.RemoveReactor(this);
		}
		
		damageable = damageable_;
		
		if(damageable != null) {
			damageable.AddReactor(this);
		}
		
	}
	
	public virtual void DetachReactor() {
		if(damageable == null) {
			return;
		}
		
		damageable.RemoveReactor(this);
		damageable = null;
	}
	
	public virtual int ReactToDamage(Damage damage, Damageable damageable, int amountPending, Vector3 position, Vector3 damageDirection, float damageFactor) {
	
		return BaseReactToDamage(damage, damageable, amountPending, position, damageDirection, damageFactor);
	}
	
	protected virtual int BaseReactToDamage(Damage damage, Damageable damageable, int amountPending, Vector3 position, Vector3 damageDirection, float damageFactor) {
		if (damage.type == defenseType || defenseType == DamageType.Everything) {
			// The pending amount already carries the factor, so it is absorbed whole.
			return amountPending;
		}
		
		return 0;
		
	}
	
	public virtual int ReactToDamageFromProjectile(Damage damage, Damageable damageable, int amountPending, Vector3 position, Vector3 damageDirection, float damageFactor, Projectile projectile) {
		
		return ReactToDamage(damage, damageable, amountPending, position, damageDirection, damageFactor);
	}
	
}

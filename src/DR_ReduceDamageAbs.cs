/*
 * Reduces matching damage by a fixed amount. With cap on, amountReduced 3 against 2 pending
 * returns 2; with cap off it returns 3. Other types return 0.
 */
using UnityEngine;

public class DR_ReduceDamageAbs : DamageReactor {
	[Tooltip("Absolute amount reduced")]
	public int amountReduced = 1;
	[Tooltip("Cap the value at the current amountPending, or let it increase the value?")]
	public bool cap = true;
	
	protected override int BaseReactToDamage(Damage damage, Damageable damageable, int amountPending, Vector3 position, Vector3 damageDirection, float damageFactor) {
		if (damage.type == defenseType || defenseType == DamageType.Everything) {
			if (cap) {
				return Mathf.Min(amountPending, amountReduced);
			}
			
			return amountReduced;
		}
		
		return 0;
	}	
}

/*
 * Reduces matching damage by a share of its raw amount times damageFactor, rounded to an integer.
 * Amount 30, ratio 0.1 and factor 1 give 3, and cap limits that to amountPending.
 */
using UnityEngine;

public class DR_ReduceDamageRatio : DamageReactor {
	[Tooltip("Ratio of damage reduced")]
	public float ratio = 0.1f;
	[Tooltip("Cap the value at the current amountPending, or let it increase the value?")]
	public bool cap = true;
	
	protected override int BaseReactToDamage(Damage damage, Damageable damageable, int amountPending, Vector3 position, Vector3 damageDirection, float damageFactor) {
		if (damage.type == defenseType || defenseType == DamageType.Everything) {
			if (cap) {
				return Mathf.Min(Mathf.RoundToInt(damage.amount * ratio * damageFactor), amountPending);
			}
			
			return Mathf.RoundToInt(damage.amount * ratio * damageFactor);
		}
		
		return 0;
	}	
}

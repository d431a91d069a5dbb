/*
 * Hits every target the range detector currently holds in a single attack, passing a bullseye flag
 * only when the charge ratio is exactly 1, and then resets the charge time.
 */
using UnityEngine;

public class AreaWeapon:Weapon
{
	/*/////////////////
	#region Methods
	/////////////*/


	protected override void AttackInternal(float chargedRatio = 0.0f)
	{
		bool bullseye =  chargedRatio == 1.0f;

		Damageable[] _targetsInRange = rangeDetector.GetCurrentTargets();
		int _targetsDetected = rangeDetector.targetsDetected;
		for(int i=0; i<rangeDetector.targetsDetected; i=Mathf.Max(-1, i)+1)
		{
			DealDamage(_targetsInRange[i], bullseye);

			// If DealDamage makes the detector's count shrink, i moves back by that shrink so the
			// same slot is read again, and Mathf.Max keeps i from going below 0 before the
			// increment. Example: with 3 targets where the first drops out, i becomes -1 and then
			// 0.
			i -= (_targetsDetected-rangeDetector.targetsDetected);
			_targetsDetected = rangeDetector.targetsDetected;
		}

		chargeTime = 0.0f;
	}

	protected override void DealDamage(Damageable damageable, bool charged)
	{
		if(damageable==null)
		{
			return;
		}

		Damage[] parsedDamages	= null;
		TransferDamages(damageable, ref parsedDamages, charged, forceCopyDamages);
		WeaponWillDamage(damageable, ref parsedDamages);
		var damageDealt = damageable.ReceiveDamage(parsedDamages, additionalDamages, teamID, attacker);
		NotifyDamage(damageDealt, damageable);
		RestoreDamages(ref damages);
	}

	/*/////////////////
	#endregion
	/////////////*/
}

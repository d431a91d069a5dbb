/*
 * Turns the weapon toward its current target right before each shot, then fires through the base
 * projectile logic.
 */
using UnityEngine;

public class AutoAimProjectilesWeapon:ProjectilesWeapon
{
	/*/////////////////
	#region Methods
	/////////////*/

	protected override void Shot(float chargedRatio)
	{
		AimAtCurrentTarget();
		base.Shot(chargedRatio); 
	}

	/*/////////////////
	#endregion
	/////////////*/
}

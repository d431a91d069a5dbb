/*
 * After the area attack, damages its own Damageable with only the additional damages, using that
 * Damageable's team, then forces its death with notification.
 */
using UnityEngine;

public class SelfExplosiveWeapon : AreaWeapon
{
	public Damageable damageableToKill;

	protected override void AttackInternal(float chargedRatio = 0f)
	{
		base.AttackInternal(chargedRatio);

		if (damageableToKill != null)
		{
			damageableToKill.ReceiveDamage(new Damage[0], additionalDamages, damageableToKill.teamID, damageableToKill.transform, 1f);
			damageableToKill.ForceDeath(null, notify: true);
		}
		chargeTime = 0f;
	}
}

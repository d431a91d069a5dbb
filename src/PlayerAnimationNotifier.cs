/*
 * Receives animation event callbacks and forwards them to the assigned PlayerActionManager. This
 * lets animation clips lock and unlock actions, and time grenade throws and close-combat hits.
 */
using UnityEngine;

public class PlayerAnimationNotifier : MonoBehaviour
{
	public PlayerActionManager player;

	public void OnLockActions()
	{
		player.LockActions();
	}
	
	public void OnUnlockActions()
	{
		player.UnlockActions();
	}
	
	public void OnGrenadeAttackEvent()
	{
		// Support weapon are generically the grenades:
		if (player.supportWeaponTriggerer == null)
			return;

		// The grenade attack is enabled only if the support weapon triggerer exists and holds a
		// weapon; otherwise the event does nothing.
		Weapon grenade = player.supportWeaponTriggerer.weapon;
		if(grenade != null)
		{
			grenade.EnableAttackWithAnimation();
		}
	}
	
	public void OnGrenadeThrown()
	{
		player.OnGrenadeThrown();
	}
	
	public void OnCloseCombatPerformAttack()
	{
		player.OnCloseCombatPerformAttack();
	}
	
	public void OnCloseCombatAnimationEnded()
	{
		player.OnCloseCombatAnimationEnded();
	}
}

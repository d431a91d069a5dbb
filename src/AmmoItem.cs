/*
 * Pickup that, when assigned to a player, reloads the player's special weapon and, if enabled, the
 * support weapon, then shows a "+N" message at the pickup with the amount each weapon reports as
 * reloaded.
 */
using UnityEngine;

public class AmmoItem : PickableItem {
	protected WeaponAttackTriggerer weaponAttackTriggerer;

	[Tooltip("If true, numberOfReloads specifies the number of specific uses reloaded, instead of the number of reloads done")]
	[SerializeField]
	protected bool reloadUsesInstead = false;
	[SerializeField]
	protected bool reloadGrenades = false;
	[SerializeField]
	protected int numberOfReloads = 1;
	[SerializeField]
	protected bool reloadSecondary = true;

	public override void AssignToPlayer(PlayerActionManager player) {
		if(player == null) return;

		if(reloadSecondary && player.specialWeaponTriggerer != null) {
			ReloadWeapon(player.specialWeaponTriggerer.weapon);
		}

		if(reloadGrenades && player.supportWeaponTriggerer != null) {
			ReloadWeapon(player.supportWeaponTriggerer.weapon);
		}
	}

	protected void ReloadWeapon(Weapon weapon) {
		if(weapon != null) {
			int reloaded = 0;

			// numberOfReloads counts single uses when reloadUsesInstead is set and whole loads
			// otherwise; one message appears for each weapon reloaded, showing that weapon's
			// returned count.
			if(reloadUsesInstead) {
				reloaded = weapon.ReloadWeaponUses(numberOfReloads);
			}
			else {
				reloaded = weapon.ReloadWeaponLoads(numberOfReloads);
			}

			ContextualMessageSystem.ShowMessage("+" + reloaded, transform.position, 1, MessageMood.Normal);
		}
	}
}

/*
 * Pickup that restores healthToRestore through the player's Damageable, doing nothing when the
 * player has none.
 */
using UnityEngine;

public class HealthItem : PickableItem {
	[SerializeField]
	protected int healthToRestore = 10;

	public override void AssignToPlayer(PlayerActionManager player) {
		Damageable d = player.damageable;

		if(d == null) return;

		d.ModifyHealth(healthToRestore, null);
	}
}

/*
 * Picks a living player as the target. The scan starts at a random index and wraps around once, so
 * a dead player at the start is skipped; if no player is alive, it returns null. A new target
 * replaces the old one only if it is a player.
 */
using UnityEngine;

public class PlayersTargetSelector : TargetSelector
{
	public override Damageable SelectTarget(TeamID teamID)
	{
		PlayerActionManager[] players = PlayerActionManager.GetPlayers();

		if (players.Length == 0)
			return null;

		int playersCount = players.Length;
		int initialIndex = Random.Range(0, playersCount);
		for (int i = 0; i < playersCount; i++)
		{
			if (initialIndex >= playersCount)
				initialIndex = 0;

			Damageable target = players[initialIndex].damageable;
			if (target != null && !target.isDead)
				return target;
			else
				initialIndex++;
		}

		return null;
	}

	public override Transform SelectChangeToNewTarget(Transform newTarget, Transform previousTarget)
	{
		if (newTarget.GetComponent<PlayerActionManager>() != null)
			return newTarget;

		return previousTarget;
	}
}

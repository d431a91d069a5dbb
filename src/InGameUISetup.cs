/*
 * Binds the two per-player UI panels to players 1 and 2. Both panels start hidden. Players already
 * present, and each player who joins later, are routed by playerID to their panel, which is shown
 * only if that player's component is enabled. Other IDs are ignored.
 */
using UnityEngine;

public class InGameUISetup : MonoBehaviour
{
	public PlayerUI player1UI;

	public PlayerUI player2UI;

	private void Start()
	{
		if (player1UI != null)
		{
			player1UI.gameObject.SetActive(value: false);
		}
		if (player2UI != null)
		{
			player2UI.gameObject.SetActive(value: false);
		}
		PlayerActionManager.playerJoinedListeners += OnPlayerJoined;
		// Players that joined before this Start get the same treatment as those reported by the
		// join event.
		PlayerActionManager[] players = PlayerActionManager.GetPlayers();
		foreach (PlayerActionManager player in players)
		{
			OnPlayerJoined(player);
		}
	}

	protected void OnPlayerJoined(PlayerActionManager player)
	{
		PlayerUI playerUI = null;
		switch (player.playerID)
		{
		case 1:
			playerUI = player1UI;
			break;
		case 2:
			playerUI = player2UI;
			break;
		}
		if (playerUI != null)
		{
			playerUI.gameObject.SetActive(player.enabled);
			playerUI.player = player;
		}
	}
}

/*
 * A loss screen. It creates one player widget per player in the grid, then picks a random
 * localized message based on who killed each player.
 */
using UnityEngine;

public class LossSummaryUI : MonoBehaviour {

	[Tooltip("UI to show info about the player. Must implement a SetPlayerID method")]
	public GameObject	playerUIPrefab;
	[Tooltip("Player UIs will be created here, and then the grid will be repositioned")]
	public UIGrid		grid;
	[Tooltip("A message about the way the players died appears in this label")]
	public UILabel		deadMessageLabel;
	[Tooltip("Scene loaded when the players leave this screen: the main menu")]
	public string		mainMenuSceneName	= "Boot";

	void Start () {
		if (grid != null && playerUIPrefab != null) {
			PlayerActionManager[] players = PlayerActionManager.GetPlayers();
			for (int i = 0; i < players.Length; i++) {
				GameObject killerUI					= GARNOVO.GameObjectUtils.Instantiate(playerUIPrefab, true, grid.transform);
				killerUI.transform.localScale		= UnityEngine.Vector3.one;
				// Requires the prefab to have a SetPlayerID receiver.
				killerUI.SendMessage("SetPlayerID", players[i].playerID);
			}
			grid.Reposition ();
		}

		ShowDeadMessage ();
	}

	/// <summary>
	/// Leaving the screen ends the session while its players are still here (so their perks are kept for the next
	/// session), then loads the main menu, where the next session starts.
	/// </summary>
	public void LeaveToMainMenu(){
		GameSessionManager.instance.EndCurrentSession ();
		UISceneLoader.current.LoadSpecificScene (mainMenuSceneName, UISceneLoader.Flags.None);
	}

	public void ShowDeadMessage(){
		if (deadMessageLabel == null) {
			return;
		}

		PlayerActionManager[] players = PlayerActionManager.GetPlayers();

		// anyAmImDying is set when a player's last killer is that player (stored as the negative
		// of its own id). imTheEeldinest is set when the last killer is any other player.
		bool     anyAmImDying   = false;
        bool     imTheEeldinest = false;
        for (int i = 0; i < players.Length; i++) {
			PlayerActionManager actionManager	= players[i];
			CharacterStatistics statistics		= StatisticsManager.instance.SessionStatisticsForPlayer(actionManager.playerID);
			if (statistics == null) {
				continue;
			}

			int killerID						= (int)statistics.LastKiller();
			// Only players killed by a player (stored as -playerID) are considered.
			if (killerID >= 0) {
				continue;
			}
			if (killerID == -actionManager.playerID) {
				anyAmImDying				= true;
			} else {
				imTheEeldinest				= true;
			}
		}

		if (players.Length > 1) {
			if (imTheEeldinest) {
				// Range with ints excludes the maximum, so the keys used are 1 to 10 here, 1 to 5
				// for LOSS_MULTI, 1 to 10 for LOSS_SELF_SINGLE and 1 to 4 for LOSS_SINGLE.
				deadMessageLabel.text = Localization.Get ("LOSS_TR_MULTI_" + UnityEngine.Random.Range (1, 11));
			} else {
				deadMessageLabel.text = Localization.Get("LOSS_MULTI_"    + UnityEngine.Random.Range (1, 6).ToString());
			}
		} else {
			if (anyAmImDying) {
				deadMessageLabel.text = Localization.Get("LOSS_SELF_SINGLE_"  + UnityEngine.Random.Range(1, 11));
			} else {
				deadMessageLabel.text = Localization.Get("LOSS_SINGLE_"       + UnityEngine.Random.Range(1, 5));
			}
		}
	}
}

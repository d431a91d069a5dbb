using System;
using UnityEngine;
using System.Collections.Generic;
using GARNOVO;

/// <summary>
/// The mission complete menu which works for both multiplayer and singleplayer
/// </summary>
public class UIMissionCompleteMultiMenu : UIMultiPlayerMenuController, UIMissionCompletePlayerSummaryInterface, UINavigationInteractionInterface {

	/// <summary>
	/// The prefab to show when the menu has ended
	/// </summary>
	[SerializeField]
	protected GameObject endedUIPrefab;

	/// <summary>
	/// The rewards provider, which assignes rewards to each player
	/// </summary>
	/// <value>The rewards provider.</value>
	public MissionCompleteRewardsProvider rewardsProvider { get; set; }

	/// <summary>
	/// Have the players ended their summaries?
	/// </summary>
	protected Dictionary<PlayerActionManager, bool> playersEnded = new Dictionary<PlayerActionManager, bool>();

	/// <summary>
	/// Configures the player's menu object
	/// <param name="playerId">The ID of the player whose container is being configured</param>
	/// </summary>
	protected override void ConfigureMenuObject (int playerId, GameObject menuObject) {
		// Find the reward summary for this player and configure it
		UIMissionCompletePlayerSummary summary = menuObject.GetComponent<UIMissionCompletePlayerSummary>();
		// Menu objects without a summary (for example the ended UI) are left unconfigured.
		if (summary != null) {
			summary.player = PlayerActionManager.GetPlayerForID(playerId);
			summary.missionCompleteDelegate = this;

			// Reloading a player's menu resets them to not ended, so the final UI waits for them
			// again.
			if (playersEnded.ContainsKey(summary.player)) {
				playersEnded[summary.player] = false;
			} else {
				playersEnded.Add(summary.player, false);
			}

			// The first reward loads right away; there is no animation wait here, unlike
			// UIMissionComplete.
			OnRewardAssignedToPlayerSummary(summary);
		}
	}

	#region UIMissionCompletePlayerSummaryInterface implementation

	/// <summary>
	/// Delegate called when a reward needs to be assigned for a player
	/// </summary>
	/// <param name="playerSummary">The player's UI where this reward should be assigned.</param>
	public void OnRewardAssignedToPlayerSummary(UIMissionCompletePlayerSummary playerSummary) {
		if (rewardsProvider == null || playerSummary == null)
			return;

		MissionReward reward = rewardsProvider.NextReward(playerSummary.player);
		if (reward != null) {
			playerSummary.LoadReward(reward);
		}
	}

	/// <summary>
	/// Gets the number of rewards left for this player
	/// </summary>
	/// <returns>The number of rewards left to be assigned for this player.</returns>
	/// <param name="player">The player whose number of reward left we want.</param>
	public int RewardsLeftToBeAssigned(PlayerActionManager player) {
		if (rewardsProvider == null)
			return 0;

		return rewardsProvider.RewardsLeft(player);
	}

	/// <summary>
	/// Called when the player ended its rewarding
	/// </summary>
	/// <param name="playerSummary">The player's summary of this screen who has finished their rewards</param>
	public void OnRewardingEnded(UIMissionCompletePlayerSummary playerSummary) {
		// Recording the end before the scan keeps this player from blocking its own check.
		PlayerActionManager player = playerSummary.player;
		if (playersEnded.ContainsKey(player)) {
			playersEnded[player] = true;
		} else {
			playersEnded.Add(player, true);
		}

		// Only close when all players have finished, this one included
		PlayerActionManager[] allPlayers = PlayerActionManager.GetPlayers();
		// i is read after the loop: reaching the end means every other player is done.
		int i = 0;
		for (; i < allPlayers.Length; i ++) {
			PlayerActionManager otherPlayer = allPlayers[i];
			// Another player blocks closing if rewards remain or its summary is marked not ended.
			// A player with no entry counts only by rewards left, so a player without a summary
			// never blocks.
			if (otherPlayer != playerSummary.player && (rewardsProvider.RewardsLeft(otherPlayer) > 0 || ( playersEnded.ContainsKey(otherPlayer) && !playersEnded[otherPlayer]) ) )
				break;
		}

		// This can run more than once if players finish again after a menu reload, pushing the
		// final UI each time.
		if (i == allPlayers.Length) {
			// All players done with their rewards
			ShowFinalUI();
		}
	}
	
	#endregion

	/// <summary>
	/// Shows the final UI on the stack where the input can be captured
	/// </summary>
	protected void ShowFinalUI() {
		// With no widget container no per-player panes were laid out, so no final UI is shown.
		if (widgetContainer == null)
			return;

		// The final UI goes on the shared stack rather than a player pane, so any player's input
		// can close it.
		GameObject endObject = UIStack.instance.PushUI(endedUIPrefab);
		if (endObject != null) {
			UIControllerNavigable controller = endObject.GetComponent<UIControllerNavigable>();
			if (controller != null) {
				// Routes the final submit back here so the rewards are granted when it is
				// confirmed.
				controller.interactionDelegate = this;
			}
		}
	}

	#region UINavigationInteractionInterface implementation

	/// <summary>
	/// Granting happens on the final submit; returning true lets the controller go on and submit.
	/// </summary>
	public bool ShouldSubmitSelection (UIControllerNavigable controller, UIInteractableComponent current) {
		if (rewardsProvider != null) {
			rewardsProvider.OnRewardsGranted();
		}
		return true;
	}

	/// <summary>
	/// Cancel is always allowed and grants nothing.
	/// </summary>
	public bool ShouldCancelSelection (UIControllerNavigable controller, UIInteractableComponent current) {
		return true;
	}

	#endregion
}

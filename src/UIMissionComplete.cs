using UnityEngine;
using System.Collections.Generic;
using GARNOVO;

/// <summary>
/// UI that shows the missiion complete UI, when the mission ended.
/// </summary>
public class UIMissionComplete : MonoBehaviour, UIMissionCompletePlayerSummaryInterface {
	/// <summary>
	/// The prefab to be instantiated for the player's summary
	/// </summary>
	[SerializeField]
	protected UIMissionCompletePlayerSummary summaryPrefab;
	/// <summary>
	/// The grid where the player summaries are going to be placed
	/// </summary>
	[SerializeField]
	protected UIGrid playerSummariesGrid;
	/// <summary>
	/// The rewards provider.
	/// </summary>
	public MissionCompleteRewardsProvider rewardsProvider;
	/// <summary>
	/// All player summaries
	/// </summary>
	protected UIMissionCompletePlayerSummary[] playerSummaries = new UIMissionCompletePlayerSummary[0];
	/// <summary>
	/// If the UI should wait for the player's vfx to end, which means waiting for the animation to start
	/// </summary>
	[SerializeField]
	protected bool waitForAnimation = true;
	/// <summary>
	/// Players whose summary has ended its rewarding
	/// </summary>
	private readonly HashSet<PlayerActionManager> finishedPlayers = new HashSet<PlayerActionManager>();
	/// <summary>
	/// If the provider has already been told to grant the rewards
	/// </summary>
	private bool rewardsGranted;

	private bool HasUnfinishedSummary(PlayerActionManager player) {
		if (finishedPlayers.Contains(player))
			return false;
		foreach (UIMissionCompletePlayerSummary summary in playerSummaries) {
			if (summary != null && summary.player == player)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Builds one summary per player from the player list at start; a player joining later gets no
	/// summary. Slot i matches player i, and stays null if the prefab lacks the summary component.
	/// </summary>
	private void Start() {
		rewardsProvider = LevelManager.instance.levelRules;
		PlayerActionManager[] players = PlayerActionManager.GetPlayers();
		playerSummaries = new UIMissionCompletePlayerSummary[players.Length];
		for (int i = 0; i < players.Length; i ++) {
			// Create player summary
			GameObject summaryObject = GameObjectUtils.Instantiate(summaryPrefab.gameObject, worldPositionStays: true, parent: playerSummariesGrid.transform);
			// Reset scale after parenting so the summary keeps its prefab size inside the grid.
			summaryObject.transform.localScale = Vector3.one;
			UIMissionCompletePlayerSummary summary = summaryObject.GetComponent<UIMissionCompletePlayerSummary>();
			if (summary != null) {
				summary.player = players[i];
				summary.missionCompleteDelegate = this;

				playerSummaries[i] = summary;

				// With waiting on, the first reward is only loaded from OnLoadAnimationEnded.
				if (!waitForAnimation) {
					// No need to wait for animation, go ahead right away
					OnRewardAssignedToPlayerSummary(summary);
				}
			}
		}
		// Ask the grid to lay out the new summaries on its next update.
		playerSummariesGrid.repositionNow = true;
	}

	public void OnLoadAnimationEnded() {
		// Entries may be null when a prefab had no summary; the null check in
		// OnRewardAssignedToPlayerSummary skips them.
		for (int i = 0; i < playerSummaries.Length; i ++) {
			// Assign first reward
			OnRewardAssignedToPlayerSummary(playerSummaries[i]);
		}
	}

	/// <summary>
	/// Delegate called when a reward needs to be assigned for a player
	/// </summary>
	/// <param name="playerSummary">The player's UI where this reward should be assigned.</param>
	public void OnRewardAssignedToPlayerSummary(UIMissionCompletePlayerSummary playerSummary) {
		// No provider or no summary means no reward is loaded; the summary keeps whatever it
		// showed.
		if (rewardsProvider == null || playerSummary == null)
			return;
		
		// A null reward means the provider has nothing more for this player, so the summary is
		// left unchanged.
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
		// Without a provider every player counts as having no rewards left.
		if (rewardsProvider == null)
			return 0;

		return rewardsProvider.RewardsLeft(player);
	}

	/// <summary>
	/// Called when the player ended its rewarding
	/// </summary>
	/// <param name="playerSummary">The player's summary of this screen who has finished their rewards</param>
	public void OnRewardingEnded(UIMissionCompletePlayerSummary playerSummary) {
		// Only close when all players have finished, this one included
		finishedPlayers.Add(playerSummary.player);
		PlayerActionManager[] allPlayers = PlayerActionManager.GetPlayers();
		// i is read after the loop: reaching the end means no other player was still busy.
		int i = 0;
		for (; i < allPlayers.Length; i ++) {
			PlayerActionManager otherPlayer = allPlayers[i];
			// The calling player is skipped because it has already reached zero rewards left.
			// Unlike RewardsLeftToBeAssigned, this requires a provider.
			if (otherPlayer != playerSummary.player && (rewardsProvider.RewardsLeft(otherPlayer) > 0 || HasUnfinishedSummary(otherPlayer)))
				break;
		}

		// Rewards are granted as soon as the last player finishes; this screen shows no final
		// step.
		if (i == allPlayers.Length && !rewardsGranted) {
			rewardsGranted = true;
			// All players done with their rewards
			// Call provider to grant rewards
			rewardsProvider.OnRewardsGranted();
		}
	}
}

/*
 * Counts the key pickups each player makes, listening to the static `PickableItem.pickedListeners`
 * from `Start` until `OnDestroy`. Each key sets the player's reward to `rewardPerKey` times that
 * player's key count. `GrantReward` later adds only the money part. The first call to
 * `CreateRewardUIForPlayer` also collects damage and health-lost extremes across all players from
 * `StatisticsManager`.
 */
using System.Collections.Generic;
using UnityEngine;

public class MissionReward_Electric : MissionReward
{
    [System.Serializable]
    public struct Reward
    {
        public int health;
        public int money;

        public Reward(int h = 0, int m = 0)
        {
            health = h;
            money = m;
        }

        public Reward GetClone()
        {
            return new Reward(health, money);
        }
    }

    public Reward rewardPerKey;

    protected bool initialized = false;
    /// <summary>
    /// Both maps are keyed by player and filled only by `OnItemPicked`; a player with no keys has
    /// no entry in either.
    /// </summary>
    protected Dictionary<PlayerActionManager, Reward> playerRewardsKeys = new Dictionary<PlayerActionManager, Reward>(2);
    protected Dictionary<PlayerActionManager, int> keysPickedByPlayer = new Dictionary<PlayerActionManager, int>(2);

    private void Start()
    {
        PickableItem.pickedListeners += OnItemPicked;
    }

    private void OnDestroy()
    {
        PickableItem.pickedListeners -= OnItemPicked;
    }

    /// <summary>
    /// Overwritten on the first `CreateRewardUIForPlayer` call; if no player has statistics, they
    /// keep their start values.
    /// </summary>
    protected int maxDamageDone = int.MinValue;
    protected int minHealthLost = int.MaxValue;
    protected int maxHealthLost = int.MaxValue;

    public override UIMissionRewardSummary CreateRewardUIForPlayer(PlayerActionManager player, MissionRewardSummaryInterface summaryDelegate)
    {
        LoadUIForPlayer(player);

        StatisticsManager statisticsManager = StatisticsManager.instance;

        // The statistics pass runs once for the whole reward, so later calls for other players
        // reuse the same extremes.
        if(!initialized)
        {
            initialized = true;
            maxDamageDone = int.MinValue;
            minHealthLost = int.MaxValue;
            maxHealthLost = int.MinValue;

            foreach (PlayerActionManager playerInGame in PlayerActionManager.GetPlayers())
            {
                CharacterStatistics stats = statisticsManager.MissionStatisticsForPlayer(playerInGame.playerID);

                if (stats == null)
                    continue;

                maxDamageDone = Mathf.Max(stats.damageDone, maxDamageDone);
                minHealthLost = Mathf.Min(stats.healthLost, minHealthLost);
                maxHealthLost = Mathf.Max(stats.healthLost, maxHealthLost);
            }
        }

        isGranted = false;

        ConfigureUI(player, summaryDelegate);
        return SummaryForPlayer(player);
    }

    public override void GrantReward(PlayerActionManager player)
    {
        if (player != null)
        {
            // A player who picked no keys gets a zero reward here, so no money is added.
            Reward reward = new Reward();
            if (playerRewardsKeys.ContainsKey(player))
            {
                reward = playerRewardsKeys[player].GetClone();
            }
                
            player.money += reward.money;
        }

        // Set even when `player` is null.
        isGranted = true;
    }

    protected void OnItemPicked(PlayerActionManager[] players, PickableItem item)
    {
        // Only `KeyItem` pickups count; every other item is ignored.
        if (!(item is KeyItem))
            return;

        for(int i = 0; i < players.Length; i++)
        {
            PlayerActionManager player = players[i];

            if(keysPickedByPlayer.ContainsKey(player))
            {
                keysPickedByPlayer[player]++;
            }
            else
            {
                keysPickedByPlayer.Add(player, 1);
            }
            // Recomputed from the count, not added on top. Example: with `rewardPerKey.money` 50,
            // a player's third key sets their money reward to 150.
            playerRewardsKeys[player] = new Reward(rewardPerKey.health * keysPickedByPlayer[player], rewardPerKey.money * keysPickedByPlayer[player]);
        }
    }
}

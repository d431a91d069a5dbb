/*
 * Base for mission rewards: it creates one summary UI per player from `rewardSummaryPrefab`, finds
 * that UI again by player, and leaves the actual grant to each subclass's `GrantReward`. Building
 * a reward runs in a fixed order: `LoadUIForPlayer` adds the UI, `isGranted` is cleared,
 * `ConfigureUI` hands over the delegate and shows it, and `SummaryForPlayer` returns it.
 * `isGranted` is one flag for the whole reward, shared by every player. `AvailableAtArea` decides
 * whether the reward fits an area range.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class MissionReward : MonoBehaviour
{
    public Sprite sprite;
    public string title;
    public string info;
    [SerializeField]
    protected int minimumAreaID = 0;
    [SerializeField]
    protected int maximumAreaID = -1;
    public UIMissionRewardSummary rewardSummaryPrefab;
    /// <summary>
    /// `LoadUIForPlayer` adds one entry per call, and adds it even when instantiation returned
    /// null; `SummaryForPlayer` skips null entries.
    /// </summary>
    protected List<UIMissionRewardSummary> rewardSummaries = new List<UIMissionRewardSummary>();

    public virtual bool isGranted { get; protected set; }
    public RewardReason rewardReason;

    [System.Serializable]
    public enum RewardReason
    {
        Other = 0, PerfectScore, Generic
    }

    public virtual UIMissionRewardSummary CreateRewardUIForPlayer(PlayerActionManager player, MissionRewardSummaryInterface summaryDelegate)
    {
        // The UI must be loaded before `ConfigureUI`, because `ConfigureUI` finds it through
        // `SummaryForPlayer`.
        LoadUIForPlayer(player);
        isGranted = false;
        ConfigureUI(player, summaryDelegate);
        return SummaryForPlayer(player);
    }

    public bool SkipRewardLoading(PlayerActionManager player)
    {
        UIMissionRewardSummary rewardUI = SummaryForPlayer(player);
        if(rewardUI != null)
            return rewardUI.SkipRewardLoading() && isGranted;
        return true;
    }

    protected void LoadUIForPlayer(PlayerActionManager player)
    {
        if (rewardSummaryPrefab == null || player == null)
            return;

        UIMissionRewardSummary rewardUI = GARNOVO.GameObjectUtils.Instantiate<UIMissionRewardSummary>(rewardSummaryPrefab.gameObject, true);
        if (rewardUI != null)
        {
            rewardUI.player = player;
        }
        rewardSummaries.Add(rewardUI);
    }

    /// <summary>
    /// Directly grants the reward to the player without any interaction in the UI
    /// </summary>
    public abstract void GrantReward(PlayerActionManager player);

    protected void ConfigureUI(PlayerActionManager player, MissionRewardSummaryInterface summaryDelegate)
    {
        UIMissionRewardSummary rewardUI = SummaryForPlayer(player);
        if(rewardUI != null)
        {
            rewardUI.summaryDelegate = summaryDelegate;

            // The assignment UI gets a perfect-score flag only when `rewardReason` is
            // `PerfectScore`.
            rewardUI.ShowRewardAssigmentUI(rewardReason == RewardReason.PerfectScore);
        }
    }

    /// <summary>
    /// Linear search that returns the first non-null summary bound to this player, or null.
    /// </summary>
    protected UIMissionRewardSummary SummaryForPlayer(PlayerActionManager player)
    {
        UIMissionRewardSummary rewardUI = null;
        for(int i = 0; i < rewardSummaries.Count; i++)
        {
            rewardUI = rewardSummaries[i];
            if(rewardUI != null && rewardUI.player == player)
            {
                return rewardUI;
            }
        }
        return null;
    }

    public bool AvailableAtArea(int areaID, int maxAreaID)
    {
        // Example: with `maxAreaID` 5 and the defaults (min 0, max -1), `maxTier` is 4 and
        // `minTier` is 0. Area 3 passes, but area 5 clamps to 4 and fails. When `maxAreaID` is 0,
        // both tiers are 0, so only area 0 passes.
        int maxTier = maximumAreaID;
        if (maxAreaID == 0) 
            maxTier = 0;
        else if (maxTier < 0)
            maxTier = maxAreaID + maxTier;

        int minTier = minimumAreaID;
        if (maxAreaID == 0)
            minTier = 0;
        else if (minTier < 0)
            minTier = maxAreaID + minTier;
        
        return areaID == Mathf.Clamp(areaID, minTier, maxTier);
    }
            
  }

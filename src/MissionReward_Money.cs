/*
 * Gives every player a fixed amount of money, `moneyGranted`, and passes that amount to the
 * summary UI when the UI is a `UIMoneyRewardSummary`.
 */
using UnityEngine;

public class MissionReward_Money : MissionReward
{
    public int moneyGranted = 200;

    public override UIMissionRewardSummary CreateRewardUIForPlayer(PlayerActionManager player, MissionRewardSummaryInterface summaryDelegate)
    {
        LoadUIForPlayer(player);
        UIMissionRewardSummary baseReward = SummaryForPlayer(player);
        UIMoneyRewardSummary rewardUI = baseReward as UIMoneyRewardSummary;
        if (rewardUI != null)
        {
            // The amount is shown only when the prefab produced a money-specific summary.
            rewardUI.moneyToShow = moneyGranted;
        }

        isGranted = false;
        ConfigureUI(player, summaryDelegate);
        return baseReward;
    }

    public override void GrantReward(PlayerActionManager player)
    {
        if (player != null)
        {
            // Each call adds the full amount again. A null player still marks the reward as
            // granted.
            player.money += moneyGranted;
        }

        isGranted = true;
    }
}

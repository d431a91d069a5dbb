/*
 * Offers the player a set of perks to choose from. The summary UI receives this reward and calls
 * `GrantSkill` with the chosen perk, and `GrantReward` then hands that perk to `PerksManager`.
 * `GrantSkill` must run before `GrantReward`, or nothing is granted and `isGranted` stays false.
 */
using UnityEngine;

public class MissionReward_Skill : MissionReward
{
    [SerializeField]
    protected GenericPerk[] perksToShow;
    [SerializeField]
    protected int skillsShownToPlayer = 3;

    /// <summary>
    /// One selection for the whole reward, cleared each time a UI is built.
    /// </summary>
    protected GenericPerk selectedPerk;

    public override UIMissionRewardSummary CreateRewardUIForPlayer(PlayerActionManager player, MissionRewardSummaryInterface summaryDelegate)
    {
        LoadUIForPlayer(player);
        PerksManager perkManager = PerksManager.instance;
        // Returns null without configuring the UI that was just loaded.
        if (perkManager == null)
            return null;

        selectedPerk = null;
        isGranted = false;
        UIMissionRewardSummary baseReward = SummaryForPlayer(player);
        UIPerkRewardSummary rewardUI = baseReward as UIPerkRewardSummary;
        if (rewardUI != null)
        {
            rewardUI.rewardSkill = this;
            rewardUI.perksToShow = perksToShow;
            // The UI chooses up to `skillsShownToPlayer` of `perksToShow` to display.
            rewardUI.numberOfPerksToShow = skillsShownToPlayer;
        }

        ConfigureUI(player, summaryDelegate);
        return baseReward;
    }

    public override void GrantReward(PlayerActionManager player)
    {
        if (selectedPerk == null)
            return;

        PerksManager perkManager = PerksManager.instance;
        if (perkManager != null)
        {
            // `isGranted` is set even when `PerksManager` is missing, as long as a perk was
            // chosen.
            perkManager.SelectPerkForPlayer(player, selectedPerk);
        }

        isGranted = true;
    }

    public void GrantSkill(GenericPerk perk)
    {
        selectedPerk = perk;
    }
}

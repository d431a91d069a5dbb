/*
 * Asks `PerksManager` to unlock a number of weapon upgrades and shows the resulting list in each
 * player's summary. The list is built on the first call and reused for later players. The unlock
 * itself happens while the list is built, so `GrantReward` only records the grant.
 */
using System.Collections.Generic;
using UnityEngine;

public class MissionReward_WeaponUpgrade : MissionReward
{
    protected List<Pair<GenericPerk, int>> weaponUpgrades;
    public int upgradesRewarded = 3;

    public override UIMissionRewardSummary CreateRewardUIForPlayer(PlayerActionManager player, MissionRewardSummaryInterface summaryDelegate)
    {
        PerksManager perkManager = PerksManager.instance;
        // Returns before any UI is loaded when there is no `PerksManager`.
        if (perkManager == null)
            return null;

        LoadUIForPlayer(player);
        if (weaponUpgrades == null) // only do once for all players
            weaponUpgrades = perkManager.UnlockUpgradesForPlayer(player, upgradesRewarded);

        UIMissionRewardSummary baseReward = SummaryForPlayer(player);
        UIWeaponUpgradeSummary rewardUI = baseReward as UIWeaponUpgradeSummary;
        if(rewardUI != null)
        {
            rewardUI.player = player;
            rewardUI.ShowUpgrades(weaponUpgrades);
        }

        isGranted = false;
        ConfigureUI(player, summaryDelegate);
        return baseReward;
    }

    public override void GrantReward(PlayerActionManager player)
    {
        // The unlock already happened when the list was built, so only the flag changes here.
        isGranted = true;
    }

    public void GrantSkill(GenericPerk perk)
    {

    }
}

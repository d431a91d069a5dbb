/*
 * Unlocks one item for sale: it picks a random hidden item from an area's list, makes it visible,
 * and shows it in each player's summary. The pick happens once, and later calls for other players
 * reuse `itemUnlocked`.
 */
using UnityEngine;

public class MissionReward_UnlockWeapon : MissionReward
{
    protected ItemOnSale itemUnlocked;
    protected int areaId = -1;

    public override UIMissionRewardSummary CreateRewardUIForPlayer(PlayerActionManager player, MissionRewardSummaryInterface summaryDelegate)
    {
        LoadUIForPlayer(player);
        if (itemUnlocked == null)
        {
            GameSessionManager sessionManager = GameSessionManager.instance;
            if (sessionManager == null)
                return null;

            // The first search uses the session's current city area.
            if (areaId < 0)
                areaId = sessionManager.currentCityArea;

            ItemOnSale[] lockedItems = sessionManager.AvailableItemsAtArea(areaId);
            int count = lockedItems.Length;
            // An empty area returns null before the UI is configured.
            if (count == 0)
                return null;

            // Walking from a random start with wrap-around visits each index once. Example: with
            // count 4 and start 2, the order is 2, 3, 0, 1.
            int start = Random.Range(0, count);

            for(int i = 0; i < count; i++)
            {
                // The offset is added to the start index, so each slot is visited once.
                int index = (start + i) % count;
                ItemOnSale itemNext = lockedItems[index];
                // Items that are already visible are skipped, so only hidden ones can be unlocked.
                if (itemNext == null || !itemNext.hiddenAtStart)
                    continue;

                itemNext.hiddenAtStart = false;
                itemUnlocked = itemNext;
                break;
            }

            // If nothing hidden was found, `itemUnlocked` stays null and the next call searches
            // the area one ID lower.
            areaId -= 1;
        }

        UIMissionRewardSummary baseReward = SummaryForPlayer(player);
        UIWeaponUnlockedReward rewardUI = baseReward as UIWeaponUnlockedReward;
        if (rewardUI != null)
        {
            rewardUI.itemOnSale = itemUnlocked;
        }

        isGranted = false;
        ConfigureUI(player, summaryDelegate);
        return baseReward;
    }

    public override void GrantReward(PlayerActionManager player)
    {
        if(itemUnlocked != null)
        {
            // `isGranted` becomes true only once an item has been picked.
            itemUnlocked.hiddenAtStart = false;
            isGranted = true;
        }
    }
}

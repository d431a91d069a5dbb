/*
 * Shop item that changes a player's health by amount. Its description shows the amount in green
 * when positive and in red otherwise.
 */
using UnityEngine;

public class RepairItemOnSale : ItemOnSale
{
    public int amount = 20;

    public override string GetDescriptionForPlayer(PlayerActionManager player)
    {
        if (amount > 0)

            return Localization.Get(description).Replace("{0}", StringUtils.FormatIntForUI_NGUI(amount, "22FF22FF"));
        else
            return Localization.Get(description).Replace("{0}", StringUtils.FormatIntForUI_NGUI(amount, "FF2222FF"));
    }

    protected override bool InternalPurchase(CharacterInventory inventory)
    {
        var player = inventory.player;
        if (player == null)
        {
            return false;
        }

        // In the item's scope, the live damageable is changed directly. Otherwise the stored
        // character data is changed and clamped between zero and initialHealth, so 90 of 100 plus
        // 20 gives 100. Stored health below zero is left untouched, and the purchase still returns
        // true.
        if (player.scope == scope)
        {
            var damageable = inventory.player.damageable;
            if (damageable == null)
            {
                return false;
            }

            damageable.ModifyHealth(amount, null);

        }
        else
        {
            var currentData = CharacterDataManager.DataForPlayer(inventory.playerID, scope);

            if (currentData != null && currentData.health >= 0)
            {
                currentData.health = Mathf.Clamp(currentData.health + amount, 0, currentData.initialHealth);
            }
        }

        return true;
    }
}

using UnityEngine;

/// <summary>
/// Shop entry for a perk. Buying selects the perk for the buyer through the PerksManager.
/// </summary>
public class PerkItemOnSale : ItemOnSale
{
    /// <summary>
    /// The perk sold; UpdateInfo copies its name, description, sprite, scope and cost.
    /// </summary>
    public GenericPerk perk;

    /// <summary>
    /// Refreshes the shop fields from the perk.
    /// </summary>
    public void UpdateInfo()
    {
        if (perk == null)
        {
            return;
        }

        descriptiveName = perk.descriptiveName;
        description = perk.description;
        itemSprite = perk.sprite;
        itemFullSprite = perk.sprite;
        iconSprite = perk.sprite;
        scope = perk.scope;
        cost = perk.cost;
        category = Category.Upgrades;
    }

    protected override bool InternalPurchase(CharacterInventory inventory)
    {
        if (perk == null || inventory.player == null)
        {
            return false;
        }

        PerksManager.instance.SelectPerkForPlayer(inventory.player, perk);

        return true;
    }

    protected override void NotifyPurchase(int playerID)
    {
        GameSessionManager.instance.PerkPurchasedForPlayer(this, playerID);
    }
}

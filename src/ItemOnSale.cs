using UnityEngine;

/// <summary>
/// A shop entry, kept on the prefabs under Resources/Items. Buying checks the buyer's money, lets
/// the subclass give the item to the buyer's inventory, spends the money and tells the session.
/// </summary>
public abstract class ItemOnSale : MonoBehaviour
{
    /// <summary>
    /// Store page the item is listed on.
    /// </summary>
    public enum Category
    {
        Supplies,
        Weapons,
        Upgrades
    }

    /// <summary>
    /// Scope of the characters the item is for; stores list the items of their own scope.
    /// </summary>
    public PlayerActionManager.PlayerScope scope = PlayerActionManager.PlayerScope.Character;

    /// <summary>
    /// Store page of the item; cost factors are also kept per category.
    /// </summary>
    public Category category = Category.Supplies;

    /// <summary>
    /// Base cost, before the session's item and category factors.
    /// </summary>
    public int cost = 0;

    /// <summary>
    /// Common items are in every store and always unlocked.
    /// </summary>
    public bool isCommon = false;

    /// <summary>
    /// Excluded items are never loaded into the session.
    /// </summary>
    public bool excludeFromBuild = false;

    /// <summary>
    /// A hidden item is shown locked until the session unlocks it.
    /// </summary>
    public bool hiddenAtStart = false;

    /// <summary>
    /// Localization key of the name.
    /// </summary>
    public string descriptiveName = "";

    /// <summary>
    /// Localization key of the description.
    /// </summary>
    public string description = "";

    /// <summary>
    /// Sprite of the item in the store rows.
    /// </summary>
    public Sprite itemSprite;

    /// <summary>
    /// Large sprite of the item, used by the reward screens.
    /// </summary>
    public Sprite itemFullSprite;

    /// <summary>
    /// Small icon of the item.
    /// </summary>
    public Sprite iconSprite;

    /// <summary>
    /// Looked up on every read, so it follows the current language.
    /// </summary>
    public string localizedName
    {
        get
        {
            return Localization.Get(descriptiveName);
        }
    }

    /// <summary>
    /// A one-time purchase is owned once bought: buying it again only equips it.
    /// </summary>
    public virtual bool oneTimePurchase
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// The cost the player pays, with the session's factors applied.
    /// </summary>
    public int GetCostForPlayerID(int playerID)
    {
        return GameSessionManager.instance.ItemCostForPlayer(this, playerID);
    }

    /// <summary>
    /// Whether the item is offered to the player; money is checked at purchase.
    /// </summary>
    public virtual bool CanBePurchasedByPlayer(PlayerActionManager player)
    {
        return player != null;
    }

    /// <summary>
    /// The localized description; subclasses fill in their numbers.
    /// </summary>
    public virtual string GetDescriptionForPlayer(PlayerActionManager player)
    {
        return Localization.Get(description);
    }

    /// <summary>
    /// Buys the item for the player, for nothing when free. An owned one-time item is equipped
    /// instead, at no cost. Returns false when the player can't pay or the item can't be given.
    /// </summary>
    public bool PurchaseForPlayer(PlayerActionManager player, bool free = false)
    {
        if (player == null)
        {
            return false;
        }

        CharacterInventory inventory = CharacterInventory.InventoryForPlayerID(player.playerID);
        if (inventory == null)
        {
            return false;
        }

        if (inventory.OwnsItem(this))
        {
            return InternalEquipItem(inventory);
        }

        int price = free ? 0 : GetCostForPlayerID(player.playerID);
        if (!player.HasEnoughMoneyFor(price))
        {
            return false;
        }

        if (!InternalPurchase(inventory))
        {
            return false;
        }

        if (price > 0)
        {
            player.SpendMoney(price);
        }

        NotifyPurchase(player.playerID);

        return true;
    }

    /// <summary>
    /// Gives the item to the inventory; false when it could not be given.
    /// </summary>
    protected virtual bool InternalPurchase(CharacterInventory inventory)
    {
        return true;
    }

    /// <summary>
    /// Equips an owned item.
    /// </summary>
    protected virtual bool InternalEquipItem(CharacterInventory inventory)
    {
        return false;
    }

    /// <summary>
    /// Tells the session of a finished purchase.
    /// </summary>
    protected virtual void NotifyPurchase(int playerID)
    {
        GameSessionManager.instance.ItemPurchasedForPlayer(this, playerID);
    }
}

using UnityEngine;

/// <summary>
/// Manages stores avialable. Instantiate an InventoryOnSaleUI for each local player with its items
/// </summary>
public class StoreUI : UIMultiPlayerMenuController 
{
    public StoreInventory storeInventory;

	[Tooltip("Scope of the items sell at this store")]
	public PlayerActionManager.PlayerScope scopeOfItems;

    protected override void ConfigureMenuObject(int playerId, GameObject menuObject)
    {
        InventoryOnSaleUI inventoryOnSale = menuObject.GetComponent<InventoryOnSaleUI>();
        if (inventoryOnSale != null)
        {
            inventoryOnSale.storeInventory      = storeInventory;
            inventoryOnSale.scopeOfItems	= scopeOfItems;
            // Set last, because the inventory setter refreshes the list using the store inventory
            // and scope set just above.
            inventoryOnSale.playerInventory     = CharacterInventory.InventoryForPlayerID(playerId);
        }
    }
}

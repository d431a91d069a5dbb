using UnityEngine;

/// <summary>
/// Display description info about the item, give options to buy it only if is not available yet
/// </summary>
public class StoreItemDescriptionSubmenu : IInventorySubmenu
{
	[Tooltip("Shows information about the item itself")]
	[SerializeField]
	protected ItemOnSaleUI itemOnSaleUI;
	
	[SerializeField]
	protected UIControllerNavigable	controllerNavigable;
	protected InventoryOnSaleUI inventoryUI;

	private void Awake()
	{
		// use me if none set
		if (controllerNavigable == null)
		{
			controllerNavigable = GetComponent<UIControllerNavigable>();
		}
	}

	public override void ShowInfoForItem(ItemOnSale item, PlayerActionManager player, InventoryOnSaleUI parentInventoryUI)
	{
		if (item == null) return;

		if (itemOnSaleUI != null)
		{
			itemOnSaleUI.inventory 		= parentInventoryUI.storeInventory;
			itemOnSaleUI.inventoryUI 	= parentInventoryUI;
			itemOnSaleUI.player 		= player;
			// The item is set last, so the row refreshes with inventory, parent UI and player
			// already in place.
			itemOnSaleUI.item			= item;
		}

		inventoryUI = parentInventoryUI;

		if (controllerNavigable != null && player != null)
		{
			controllerNavigable.SetPlayerID(player.playerID);
		}
	}

	/// <summary>
	/// Acts as a click on the list's selected row, so buying or equipping follows the same rules as
	/// the list.
	/// </summary>
	public void OnItemClicked()
	{
		if (inventoryUI != null)
		{
			inventoryUI.OnItemClicked(inventoryUI.selectedItemUI);
		}
	}
}

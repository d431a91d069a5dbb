using UnityEngine;

/// <summary>
/// Base for submenus that display information about an item offered at a store
/// </summary>
public abstract class IInventorySubmenu : MonoBehaviour
{
	/// <summary>
	/// Fills the submenu for one item; the parent UI is passed so the submenu can call back into it
	/// for purchase or cancel.
	/// </summary>
	public abstract void ShowInfoForItem(ItemOnSale item, PlayerActionManager player, InventoryOnSaleUI parentInventoryUI);
}

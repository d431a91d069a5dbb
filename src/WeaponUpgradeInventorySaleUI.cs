/*
 * A sale screen for weapon upgrade perks. ShowUpgrades rebuilds the sale list from the given
 * perks. When a purchase maxes out a perk for the buyer, that item is removed and the selection
 * moves to a neighbouring item before the base purchase handling runs.
 */
using UnityEngine;
using System.Collections.Generic;

public class WeaponUpgradeInventorySaleUI : InventoryOnSaleUI {

	public void ShowUpgrades(List<Pair<GenericPerk, int>> upgrades) {
		if (upgrades == null)
			return;
		
		itemsOnSale.Clear();

		for (int i = 0; i < upgrades.Count; ++i) {
			GenericPerk upgradePerk = upgrades[i].First;
			// Each perk keeps its PerkItemOnSale component, and a new one is linked to the perk
			// only the first time.
			PerkItemOnSale item = upgradePerk.GetComponent<PerkItemOnSale>();
			if (item == null) {
				item = upgradePerk.gameObject.AddComponent<PerkItemOnSale>();
				item.perk = upgradePerk;
			}

			item.UpdateInfo();
			itemsOnSale.Add(item);
		}

		UpdateItems(reloadItemsOnUpdate);
	}

	override protected void OnPurchaseDone(ItemOnSale itemPurchased, PlayerActionManager player) {
		if (player == null)
			return;

		PerkItemOnSale perkSold = itemPurchased as PerkItemOnSale;
		if (perkSold == null)
			return;

		GenericPerk perk = perkSold.perk;
		if (perk == null)
			return;
		
		if (PerksManager.instance.IsPerkByIDMaxedOutForPlayer(perk.ID, player.playerID)) {
			// Ends at Count if no item matches selectedItem.
			int lastSelectedIndex = 0;
			for (;lastSelectedIndex < itemsOnSale.Count; lastSelectedIndex++) {
				if (itemsOnSale[lastSelectedIndex] == selectedItem) {
					break;
				}
			}
					
			itemsOnSale.Remove(itemPurchased);
			
			int itemCount = itemsOnSale.Count;
			
			selectedItem = null;
						
			// For example, removing index 2 of 3 leaves 2 items, so index 1 is chosen; with
			// nothing left, the selection stays null.
			if (lastSelectedIndex >= itemCount  && lastSelectedIndex > 0)
				lastSelectedIndex = itemCount - 1;

			if (itemCount > 0) {
				selectedItem = itemsOnSale[lastSelectedIndex];
			}

			UpdateItems(reloadItemsOnUpdate);

			List<Transform> children = grid.GetChildList ();
			if (children.Count > lastSelectedIndex) {
				ItemSelected(children[lastSelectedIndex].GetComponent<ItemOnSaleUI>());
			}

			if(controller != null)
			{
				// Refetches candidates from the rebuilt grid, reselects the kept item, then drops
				// the current menu object's components.
				controller.FetchInteractableComponents();
				if(selectedItem != null)
				{
					controller.selected = selectedItem.GetComponent<UIInteractableComponent>();
				}
				controller.RemoveInteractableComponentsFromObject(currentMenuObject);
			}

			// Closes the menu once nothing remains selectable.
			if (selectedItem == null && menuContainer) {
				menuContainer.CloseCurrentMenu();
			}
		}

		// Runs for every purchase, whether or not the perk is maxed out.
		base.OnPurchaseDone(itemPurchased, player);
	}
}

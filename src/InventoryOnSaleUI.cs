/*
 * Builds a per-player store list from the store inventory, filtered by scope, category and what
 * the player can buy. Items that survive the filter are mapped onto item buttons in a grid:
 * existing buttons are reused, new ones are instantiated, and an exit button is kept last.
 * Selecting a button shows a description submenu in the menu container. Clicking an unowned item
 * the player can afford opens a purchase submenu; clicking an owned item equips it. The purchase
 * submenu calls back into TryPurchase or OnCancelPurchase, and a successful purchase notifies
 * purchaseListeners. Setting playerInventory triggers a refresh, so storeInventory and
 * scopeOfItems must be set before it.
 */
using System.Collections.Generic;
using UnityEngine;
using GARNOVO;

/// <summary>
/// Manages items that should be offered at a store. Also, given a character inventory, will signal
/// if there is an error when purchasing or the user does not have enough money.
/// </summary>
public class InventoryOnSaleUI : MonoBehaviour, NestedPrefabProxyInterface
{
	public delegate void OnItemPurchased(InventoryOnSaleUI inventoryUI, ItemOnSale item);

	[HideInInspector]
	protected CharacterInventory mPlayerInventory;
	protected PlayerActionManager player;

	public StoreInventory storeInventory;

	[HideInInspector]
	public PlayerActionManager.PlayerScope scopeOfItems;
	
	[Tooltip("Category of items that can be shown in the store")]
	[SerializeField]
	protected ItemOnSale.Category categoryToShow = ItemOnSale.Category.Supplies;

	[Tooltip("Should reload the available items when updated the list? Defaults to false to avoid showing more items when granting a reward")]
	[SerializeField]
	protected bool reloadItemsOnUpdate = false;

	/// <summary>
	/// Not read or written anywhere in this class.
	/// </summary>
	protected bool showingPurchaseMenu;
	
	/// <summary>
	/// Holds only the items the current player can buy. UpdateItemsFromList rewrites it in place
	/// and keeps it in the same order as the grid buttons.
	/// </summary>
	public List<ItemOnSale>	itemsOnSale = new List<ItemOnSale>();

	protected ItemOnSaleUI mSelectedItemUI; 
	
	public UILabel		descriptionLabel;
	public UIGrid		grid;

	public GameObject	itemUIPrefab;

	[SerializeField] protected GARNOVO.FMODExtensions.FMODEventWrapper purchaseSuccessEvent;
	[SerializeField] protected GARNOVO.FMODExtensions.FMODEventWrapper purchaseFailedEvent;


	protected UIControllerNavigable mMenuController;
	/// <summary>
	/// Found among this object and its children. It can be the same component as menuController.
	/// </summary>
	protected UIControllerNavigable controller;

	public	UIMenuContainer		menuContainer;

	public	PlayerUI			playerUI;

	public	GameObject	purchaseMenuPrefab;
	public	GameObject	descriptionMenuPrefab;

	protected IInventorySubmenu	purchaseMenu;
	protected IInventorySubmenu	descriptionMenu;

	[Tooltip("If specified, this prefab is placed at the end of the list of elements, to exit the menu")]
	[SerializeField]
	protected GameObject	exitButtonPrefab;

	/// <summary>
	/// Destroyed and re-added on every list rebuild so it always stays after the item buttons.
	/// </summary>
	protected GameObject exitButton;

	protected GameObject mCurrentMenuObject;
	/// <summary>
	/// When set, End calls this instead of cancelling menuController.
	/// </summary>
	protected System.Action callOnEnd;

	public ItemOnSale selectedItem
	{
		get; 
		protected set; 
	}
	
	public CharacterInventory playerInventory
	{
		get
		{
			return mPlayerInventory;
		}
		set
		{
			mPlayerInventory = value;
			if (mPlayerInventory != null)
			{
				// If the value is null, player keeps its previous value; only the list is
				// refreshed.
				this.player = mPlayerInventory.player;
				if (menuController != null)
				{
					menuController.SetPlayerID(player.playerID);
				}
			}
			// With the default of false, a list that is already filled is not requested again from
			// the store; it is only refiltered and redrawn.
			UpdateItems(reloadItemsOnUpdate);
		}
	}

	public ItemOnSaleUI selectedItemUI
	{
		get
		{
			return mSelectedItemUI;
		}

		protected  set
		{
			// Returning early on an unchanged value avoids toggling the selection animation off
			// and on.
			if (mSelectedItemUI == value) return;
			if (mSelectedItemUI != null)
			{
				mSelectedItemUI.SetSelected(false);
			}

			if (controller != null)
			{
				// Undoes the ForbidMouseSelection applied by the purchase menu, so changing the
				// item also re-enables mouse picking.
				controller.AllowMouseSelection();
			}
			mSelectedItemUI = value;

			if (mSelectedItemUI != null)
			{
				mSelectedItemUI.SetSelected(true);
			}
		}
	}

	public UIControllerNavigable menuController
	{
		get
		{
			return mMenuController;
		}
		protected set
		{
			mMenuController = value;
		}
	}

	public GameObject currentMenuObject
	{
		get
		{
			return mCurrentMenuObject;
		}

		protected set
		{
			// Returning on an unchanged value keeps the container from reloading a menu that is
			// already shown.
			if (this.currentMenuObject == value) return;

			mCurrentMenuObject = value;

			if (menuContainer != null)
			{
				if (mCurrentMenuObject != null)
				{
					// Passing the grid controller lets the container link the submenu to it; a
					// null value closes the container instead.
					menuContainer.LoadMenu(mCurrentMenuObject, controller);
				}
				else
				{
					menuContainer.CloseCurrentMenu();
				}
			}
		}
	}

	// Use this for initialization
	protected void Start ()
	{
		menuController = GetComponent<UIControllerNavigable>();
		if (menuController != null && player != null)
		{
			menuController.SetPlayerID(player.playerID);
		}

		if(menuContainer != null)
		{
			// Back from a submenu returns to the description menu rather than leaving the store.
			menuContainer.customBackAction = DismissCurrentSubmenu;
		}

		purchaseSuccessEvent.Initialize(transform);
		purchaseFailedEvent.Initialize(transform);

		if (playerUI != null)
		{
			playerUI.player 		= player;
			playerUI.UpdateScope	(scopeOfItems);
		}
		// Looked up after menuController, because GetComponentInChildren also matches this object
		// itself.
		controller = transform.GetComponentInChildren<UIControllerNavigable>();

		// Forces a store query even when the list already holds items.
		UpdateItems(true);
	}

	// Update is called once per frame
	protected void LateUpdate ()
	{
		if (grid != null)
		{
			// Repositions every frame so the grid follows buttons that were added or destroyed
			// during the frame.
			grid.Reposition();
		}
	}

	/// <summary>
	/// When reloadItems is true, the store list is filtered first. The filtered result is then
	/// passed through UpdateItemsFromList again as a copy, so a full reload builds the buttons
	/// twice.
	/// </summary>
	protected void UpdateItems(bool reloadItems = true)
	{
		// only request the items if the list is empty
		if (reloadItems || itemsOnSale.Count == 0)
		{
			if (storeInventory != null)
				UpdateItemsFromList(storeInventory.GetItemsWithScope(scopeOfItems, categoryToShow));
		}

		// A copy is passed because UpdateItemsFromList overwrites itemsOnSale while it reads from
		// its argument; passing the same list would mix the two.
		UpdateItemsFromList(new List<ItemOnSale>(itemsOnSale));
	}

	/// <summary>
	/// Compacts the buyable items to the front of itemsOnSale. For example, five input items where
	/// only the first, third and fifth pass CanBePurchasedByPlayer leave three entries. It then
	/// matches grid children to those entries by index and rebuilds the exit button and the
	/// controller selection.
	/// </summary>
	protected void UpdateItemsFromList(List<ItemOnSale> items)
	{
		int numItems = items.Count;
		if (itemsOnSale.Count > numItems)
		{
			// Trimming first means every index written later is either an overwrite or the next
			// Add.
			itemsOnSale.RemoveRange(numItems, itemsOnSale.Count - numItems);
		}


		// filter to those the player can buy
		int curItem = 0;
		for (int i = 0; i < numItems; i++)
		{
			ItemOnSale item = items[i];
			
			if (item.CanBePurchasedByPlayer(player))
			{
				if (itemsOnSale.Count <= curItem)
				{
					itemsOnSale.Add(item);
				}
				else
				{
					itemsOnSale[curItem] = item;
				}
				curItem ++;
			}
		}

		if (itemsOnSale.Count > curItem)
		{
			// Drops stale entries beyond the last buyable item.
			itemsOnSale.RemoveRange(curItem, itemsOnSale.Count - curItem);
		}

		if (grid ==null) return;

		// update cached values
		numItems = itemsOnSale.Count;

		List<Transform> cacheList = grid.GetChildList();		

		// destroy childs that are no longer needed
		for (int i = 0; i < cacheList.Count; i++)
		{
			// destroy no matter childs for now
			if (i >= numItems)
			{
				// DestroyImmediate removes surplus buttons right away, so the Reposition and
				// controller fetch below do not count them.
				DestroyImmediate(cacheList[i].gameObject);
			}
		}

		// update the cache list
		if (numItems < cacheList.Count)
		{
			cacheList.RemoveRange(numItems, cacheList.Count - numItems);
		}

		// destroy extra elements
		if (exitButton != null)
		{
			DestroyImmediate(exitButton);
			exitButton = null;
		}

		grid.Reposition();

		// Number of reusable buttons. They already carry click and select listeners, which is why
		// those listeners are added only to new instances.
		int numButtonsForItems = cacheList.Count;
		// update selected item now
		ItemOnSaleUI selected = selectedItemUI;

		// once in cacheList, no need to fetch components again
		for(int i = 0; i < itemsOnSale.Count;i ++)
		{
			ItemOnSaleUI itemUIClone = null;

			// get from the cache list
			if (numButtonsForItems > i)
			{
				Transform transform = cacheList[i];
				if (transform != null)
				{
					itemUIClone = cacheList[i].GetComponent<ItemOnSaleUI>();
				}
				else
				{
					cacheList.RemoveAt(i);
				}
			}

			// not cached, instantiate
			if (itemUIClone == null)
			{
				// instantiate
				GameObject newButton = GameObjectUtils.Instantiate(itemUIPrefab, true, grid.transform);
				
				// reset local transform
				newButton.transform.localScale = Vector3.one;
				
				// get the UI of  the item
				itemUIClone = newButton.GetComponent<ItemOnSaleUI>();
				
				if(itemUIClone != null)
				{
					// Clicking routes to OnItemClicked and keyboard or mouse focus routes to
					// ItemSelected.
					itemUIClone.clickListeners += OnItemClicked;
					itemUIClone.selectListeners += ItemSelected;
				}
			}

			// might be null if not compatible prefab was attached
			if (itemUIClone != null)
			{
				// update common items
				itemUIClone.inventory 	= storeInventory;
				// Assigned before item, because the item setter calls UpdateInfo, which queries
				// this reference for ownership and availability.
				itemUIClone.inventoryUI = this;
				
				// The button refreshes only when the item differs from the one it already holds.
				itemUIClone.item = itemsOnSale[i];
				
				// set the selected item
				if (selected == null)
				{
					selected = itemUIClone;
				} 
			}
		}

		// instantiate the prefab here
		if (exitButton == null)
		{
			exitButton = AddExitButtonToGrid(exitButtonPrefab, grid);
		}


		grid.Reposition();

		if (controller == null)
		{
			controller = transform.GetComponentInChildren<UIControllerNavigable>();
		}
		// update selection
		if (controller != null)
		{
			// The controller is refetched so it sees the new buttons. The current submenu's
			// components are then removed so they do not join the grid navigation.
			controller.FetchInteractableComponents();
			if (selected != null)
			{
				controller.selected = selected.GetComponent<UIInteractableComponent>();
			}

			controller.RemoveInteractableComponentsFromObject(currentMenuObject);
		}
	}

	public void ItemSelected(UIInteractableButton button)
	{
		ItemOnSaleUI selectedItem = button as ItemOnSaleUI;

		// Selecting the same button again does not reload the description menu.
		if (selectedItemUI == selectedItem) return;

		selectedItemUI = selectedItem;

		if (selectedItem == null)
		{
			this.selectedItem = null;
		}
		else
		{
			this.selectedItem = selectedItem.item;
		}

		ShowDescriptionMenuForSelectedItem();

	}

	public void ItemDeselected(UIInteractableButton button)
	{
		// Clears the selection only when the exit button was actually selected. This closes the
		// description submenu through ShowDescriptionMenuForSelectedItem.
		if (button.state == UIInteractableComponent.State.Selected)
		{
			ItemSelected(null);
		}
	}

	public void OnItemClicked(UIInteractableButton itemButtonUI)
	{
		ItemOnSaleUI uiForItem = itemButtonUI as ItemOnSaleUI;
		if (uiForItem == null) return;

		// A click also selects the button, even when the click ends in a failed purchase.
		selectedItemUI = uiForItem;

		ItemOnSale selectedItem = uiForItem.item;
		if (selectedItem == null) return;



		if (playerInventory != null)
		{
			//if not owned by player, display a dialog asking to purchase the item
			if (!playerInventory.OwnsItem(selectedItem))
			{
				// Cost depends on the player ID, so the same item can cost different players
				// different amounts.
				if (player.HasEnoughMoneyFor(selectedItem.GetCostForPlayerID(player.playerID)))
				{
					ShowPurchaseMenuForSelectedItem();
					return;
				}
				else
				{
					purchaseFailedEvent.Start(false);
					// Plays the failure animation on the clicked button without opening any menu.
					selectedItemUI.OnItemPurchased(false);
					return;
				}
			}
			else
			{
				// An owned item is equipped directly, with no submenu.
				playerInventory.EquipItem (selectedItem);
			}
		}
	}

	protected GameObject AddExitButtonToGrid(GameObject buttonPrefab, UIGrid grid)
	{
		if (buttonPrefab == null || grid == null) return null;

		UIInteractableButton uiButton = GameObjectUtils.Instantiate<UIInteractableButton>(buttonPrefab, true, grid.transform);
		uiButton.transform.localScale = GARNOVO.Math.Constants.V3_ONE;

		uiButton.clickListeners 	+= End;
		// Selecting the exit button clears the item selection, which closes the description
		// submenu.
		uiButton.selectListeners	+= ItemDeselected;

		return uiButton.gameObject;
	}

	public void SetExitCall(System.Action callOnEnd_)
	{
		callOnEnd = callOnEnd_;
	}

	public void End(UIInteractableButton button)
	{
		if (callOnEnd != null)
		{
			callOnEnd();
		}
		else if (menuController != null)
		{
			menuController.CancelCurrent();
		}
	}

	protected bool DismissCurrentSubmenu(UIMenuContainer container_)
	{
		// Returning true reports the back action as handled, so the container does not process it
		// further.
		ShowDescriptionMenuForSelectedItem();

		return true;
	}

	protected virtual void ShowPurchaseMenuForSelectedItem()
	{
		if (selectedItem == null) return;

		// Instantiated once, then reused for every later item.
		if (purchaseMenu == null)
		{
			GameObject instance = GameObjectUtils.Instantiate(purchaseMenuPrefab, true, menuContainer.transform);
			instance.transform.localScale = Vector3.one;
			purchaseMenu = instance.GetComponent<IInventorySubmenu>();
		}

		// ensure that we do not try to reuse the selectable controllers
		currentMenuObject = purchaseMenu.gameObject;

		if (purchaseMenu != null)
		{
			purchaseMenu.ShowInfoForItem(selectedItem, player, this);
			purchaseMenu.gameObject.SetActive(true);
		}

		// deactivate mouse controls while shown
		if (controller != null)
		{
			controller.RemoveInteractableComponentsFromObject(currentMenuObject);
			// Mouse selection stays forbidden until OnCancelPurchase, a successful TryPurchase or
			// a change of selectedItemUI allows it again.
			controller.ForbidMouseSelection(true);
		}
	}

	protected virtual void ShowDescriptionMenuForSelectedItem()
	{
		if (selectedItem == null)
		{
			// With nothing selected, the container closes the current submenu.
			currentMenuObject = null;
			return;
		}

		if (descriptionMenu == null)
		{
			GameObject instance = GameObjectUtils.Instantiate(descriptionMenuPrefab, true, menuContainer.transform);
			instance.transform.localScale = Vector3.one;
			descriptionMenu = instance.GetComponent<IInventorySubmenu>();
		}

		currentMenuObject = descriptionMenu.gameObject;

		if (descriptionMenu != null)
		{
			descriptionMenu.ShowInfoForItem(selectedItem, player, this);
			descriptionMenu.gameObject.SetActive(true);
		}
		
		if (controller != null)
		{
			controller.RemoveInteractableComponentsFromObject(currentMenuObject);
		}
	}

	public void TryPurchase()
	{
		// Expects a selected item, which is the case when it is reached from the purchase submenu.
		bool success = selectedItem.PurchaseForPlayer(player);
		if (descriptionLabel != null)
		{
			descriptionLabel.text = success ? Localization.Get("PURCHASE_SUCCESS") : Localization.Get("PURCHASE_FAIL");
		}

		if (selectedItemUI != null)
		{
			selectedItemUI.OnItemPurchased(success);
		}

		if (success) 
		{
			if (controller != null)
			{
				// On failure, mouse selection stays forbidden and the purchase submenu stays open.
				controller.AllowMouseSelection();
			}

			if (playerUI != null)
			{
				playerUI.UpdateUI();
			}

			purchaseSuccessEvent.Start(true);
			// Listeners are invoked only for successful purchases.
			OnPurchaseDone(selectedItem, player);
		}
		else 
		{
			purchaseFailedEvent.Start(true);
		}		
	}

	public void OnCancelPurchase()
	{
		if (controller != null)
		{
			controller.AllowMouseSelection();
		}

		ShowDescriptionMenuForSelectedItem();
	}

	public OnItemPurchased purchaseListeners;
	protected virtual void OnPurchaseDone(ItemOnSale itemPurchased, PlayerActionManager player)
	{
		if (purchaseListeners != null)
		{
			purchaseListeners(this, itemPurchased);
		}
	}

	public void ShowCustomMenuForSelectedItem()
	{

	}

	public bool IsItemOwnedByCurrentPlayer(ItemOnSale item)
	{
		if (item == null)
		{
			return false;
		}

		if (playerInventory != null)
		{
			return playerInventory.OwnsItem(item);
		}
		return false;
	}

	public bool IsItemAvailableAtStore(ItemOnSale item)
	{
		// Without a store inventory, every item counts as available.
		if (storeInventory == null) return true;

		return storeInventory.IsItemInTheStore(item);
	}

    public void OnPrefabInstantiated(GameObject proxyObject, GameObject gameObject)
    {
        // we only know about the proxy
        // this kills the need for a static setup in scene
        PlayerUI probablyProxy = gameObject.GetComponent<PlayerUI>();
        if (probablyProxy != null)
        {
            this.playerUI = probablyProxy;
        }
    }
}

/*
 * Displays one store item as a selectable button: its labels, sprites and animator flags for
 * selected, locked, purchased, equipped and affordable. The owning InventoryOnSaleUI assigns
 * inventory and inventoryUI before item; setting item then runs UpdateInfo and UpdateLockedState.
 * Ownership, availability and the buyer's inventory are queried back through inventoryUI. After a
 * purchase, OnItemPurchased plays the animation, and OnItemPurchaseAnimationEnded refreshes the
 * display once that animation ends.
 */
using UnityEngine;

/// <summary>
/// UI element of a store. Displays info about the item and a component that allows selecting such item.
/// </summary>
public class ItemOnSaleUI : UIInteractableButton
{
	protected ItemOnSale mItem;

	[HideInInspector]
	public StoreInventory inventory;

	[Header("Item on sale specific")]
	public UILabel		nameLabel;
	public UILabel		descriptionLabel;
	public UILabel		costLabel;

	public UI2DSprite	itemSprite;
	public UI2DSprite	iconSprite;

	[Tooltip("Show the minus sign in the cost label?")]
	[SerializeField]
	protected bool		showMinusSign;

	/// <summary>
	/// Used for the item description. Only StoreItemDescriptionSubmenu assigns it; the grid buttons
	/// built by InventoryOnSaleUI leave it unset.
	/// </summary>
	protected PlayerActionManager mPlayer;

	public InventoryOnSaleUI inventoryUI;

	public virtual ItemOnSale item
	{
		get
		{
			return mItem;
		}

		set
		{
			// Reassigning the same item does not refresh the labels.
			if (mItem == value) return;

			mItem = value;
			UpdateInfo();
			UpdateLockedState();
		}
	}

	public PlayerActionManager player
	{
		get
		{
			return mPlayer;
		}

		set
		{
			if (mPlayer == value) return;

			mPlayer = value;
		}
	}

	#region Animation states
	/// <summary>
	/// Animator parameter IDs are hashed once and shared by all instances.
	/// </summary>
	public static int hashed_TR_Purchase 		= Animator.StringToHash("TR_Purchase");
	public static int hashed_B_Selected		 	= Animator.StringToHash("B_Selected");
	public static int hashed_B_Locked		 	= Animator.StringToHash("B_Locked");
	public static int hashed_B_Purchased	 	= Animator.StringToHash("B_Purchased");
	public static int hashed_B_EnoughMoney	 	= Animator.StringToHash("B_EnoughMoney");
	public static int hashed_B_Success		 	= Animator.StringToHash("B_Success");
	public static int hashed_B_Equipped		 	= Animator.StringToHash("B_Equipped");
	#endregion

	public Animator animator;

	public override void SetSelected(bool selected)
	{
		// Parameters are set only while the animator is active and enabled; the base selection
		// logic still runs in every case.
		if (animator != null && animator.isActiveAndEnabled)
		{
			animator.SetBool(hashed_B_Selected, selected);
		}
		base.SetSelected(selected);
	}

	public void OnItemPurchased(bool success)
	{
		if (animator != null && animator.isActiveAndEnabled)
		{
			animator.SetBool(hashed_B_Success, success);
			animator.SetTrigger(hashed_TR_Purchase);
		}
	}

	public void OnItemEquipped (bool unequippedInstead)
	{
		if (animator != null && animator.isActiveAndEnabled)
		{
			// The flag is inverted, so passing true clears the equipped state.
			animator.SetBool(hashed_B_Equipped, !unequippedInstead);
		}
	}

	public virtual void UpdateInfo()
	{
		bool owned = false;
		if (inventoryUI != null)
		{
			owned = inventoryUI.IsItemOwnedByCurrentPlayer(item);
			if (animator != null)
			{
				animator.SetBool(hashed_B_Purchased, owned);;
			}
		}
		
		if (nameLabel != null)
		{
			if (item == null)
			{
				nameLabel.text = "---";
			}
			else
			{
				nameLabel.text = item.localizedName;
			}
		}

		// availability and locked state may differ
		bool available = inventoryUI == null || inventoryUI.IsItemAvailableAtStore(item);

		if (descriptionLabel != null)
		{
			// An item hidden at start shows the locked text even when it is available.
			if (item == null || item.hiddenAtStart )
			{
				descriptionLabel.text = Localization.Get("ITEM_LOCKED");
			}
			else if (!available)
			{
				// unavailable at store, display info about the store
				int storeId = GameSessionManager.instance.StoreIDForItem(item, inventoryUI.storeInventory.areaId);
				Store store = Store.StoreById(storeId);

				ZipCodeController zm = ZipCodeController.instance;

				// Without a ZipCodeController, the description label keeps whatever text it had
				// before.
				if (zm != null)
				{
					string zip = zm.ZipToString(zm.ZipCodeForPosition(store.transform.position));

					descriptionLabel.text = TextForItemAtStoreInDistrict(zip);
				}
			}
			else
			{
				descriptionLabel.text = item.GetDescriptionForPlayer(player);
			}
		}
		
		if (costLabel != null)
		{
			// Cost label precedence: owned items show the bought text, then unknown or hidden
			// items show the unknown price, then available items show the cost, and otherwise the
			// item is marked as not available. Without inventoryUI, a known item that is not owned
			// leaves the label unchanged.
			if (owned)
			{
				costLabel.text = Localization.Get("PRICE_BOUGHT");
			}
			else if (item == null || item.hiddenAtStart)
			{
				costLabel.text =  Localization.Get("PRICE_UNKNOWN");
			}
			else if (inventoryUI != null)
			{
				if (available)
				{
					CharacterInventory ownerPlayer = inventoryUI.playerInventory;
					int cost = item.GetCostForPlayerID(ownerPlayer.playerID);

					costLabel.text = StringUtils.IntToString(cost);
					if (animator != null)
					{
						// Compares the buyer's money with the same per-player cost that is shown
						// in the label.
						animator.SetBool(hashed_B_EnoughMoney, ownerPlayer.HasEnoughMoneyFor(cost));
					}
				
				}
				else
				{
					costLabel.text = Localization.Get("PRICE_NOT_AVAILABLE");
				}
			}

		}

		if (itemSprite != null)
		{
			if (item == null)
			{
				itemSprite.enabled = false;
			}
			else
			{
				itemSprite.sprite2D = item.itemSprite;
				itemSprite.enabled = true;
			}

		}

		if (iconSprite != null)
		{
			// An item without an icon hides the icon sprite instead of showing the previous one.
			if (item == null || item.iconSprite == null)
			{
				iconSprite.enabled = false;
			}
			else
			{
				iconSprite.sprite2D = item.iconSprite;
				iconSprite.enabled = true;
			}
		}
	}


	public void UpdateLockedState()
	{	
		// no animator? not important
		if (animator == null || !animator.isActiveAndEnabled) return;

		if (inventory != null)
		{
			inventory.IsItemInTheStore(item);
		}

		// Locked means hidden at start; an item that is only missing from this store is not
		// locked.
		animator.SetBool(hashed_B_Locked, item != null && item.hiddenAtStart);
	}

	/// <summary>
	/// Called after the item was purchased at the store and its animation just ended
	/// </summary>
	public void OnItemPurchaseAnimationEnded()
	{
		UpdateInfo();
		UpdateLockedState();
	}

	protected string TextForItemAtStoreInDistrict(string districtString)
	{
		string st = Localization.Get("ITEM_IN_OTHER_STORE");

		// The localized text must contain {0}; it is replaced with the district string.
		return st.Replace("{0}", districtString);
	}

	protected void LateUpdate()
	{
		if (itemSprite != null && itemSprite.enabled)
		{
			// Runs every frame so enabled sprites keep their pixel-perfect size after a sprite
			// swap.
			itemSprite.MakePixelPerfect();
		}

		if (iconSprite != null && iconSprite.enabled)
		{
			iconSprite.MakePixelPerfect();
		}
	}
}

/*
 * Extends the description submenu into a purchase form. It shows the cost text, the money left
 * after buying, and a purchase button that is hidden or disabled when the purchase cannot go
 * ahead. Its buttons forward to the parent InventoryOnSaleUI through TryPurchase and
 * OnCancelPurchase.
 */
using UnityEngine;

public class StorePurchaseSubmenu : StoreItemDescriptionSubmenu
{
	public UILabel descriptionLabel;
	
    [SerializeField]
	protected UIButton purchaseButton;

    [SerializeField]
	protected UIControllerNavigable	 	menuController;
    
    [Tooltip("The resulting money after the future purchase is shown here")]
    [SerializeField]
    protected UILabel resultLabel;
    
	public override void ShowInfoForItem(ItemOnSale item, PlayerActionManager player, InventoryOnSaleUI parentInventoryUI)
	{
        base.ShowInfoForItem(item, player, parentInventoryUI);
		int itemCost = 0;
		if (player != null)
		{
			itemCost = item.GetCostForPlayerID(player.playerID);			
		}
        // For example, 100 money and a cost of 30 show 70 and keep the button visible. A cost of
        // 130 gives -30, which shows the no-money text and hides the button.
        int newMoney = player.totalMoney - itemCost;

        bool itemAvailable = parentInventoryUI.IsItemAvailableAtStore(item);

		// Hidden or unavailable items keep the description set by the base submenu.
		if (!item.hiddenAtStart && itemAvailable)
		{
			if (descriptionLabel != null)
			{
				descriptionLabel.text = PurchaseTextForItem(item.localizedName, itemCost);
			}
		}

        if (resultLabel != null)
        {
            if (newMoney < 0)
            {
                resultLabel.text = Localization.Get("NO_MONEY_AVAILABLE");
            }
            else
            {
                resultLabel.text = newMoney.ToString();
            }
        }

		if (purchaseButton != null)
		{
			// if not enough money, print that on resultLabel
			purchaseButton.gameObject.SetActive(newMoney >= 0);

			// The button is disabled when money would go negative, the item is hidden, there is no
			// player, or the player cannot afford the cost. Otherwise it is enabled only when the
			// item is available at this store.
			if (newMoney < 0 || item.hiddenAtStart || 
				(player == null) || !player.HasEnoughMoneyFor(item.GetCostForPlayerID(player.playerID)))
			{
				purchaseButton.SetState(UIButtonColor.State.Disabled, true);
				purchaseButton.enabled = false;
			}
			else if (itemAvailable)
			{
				purchaseButton.enabled = true;
			}
			else 
			{
				purchaseButton.SetState(UIButtonColor.State.Disabled, true);
				purchaseButton.enabled = false;
			}
		}
		
		if (menuController != null && player != null)
		{
			menuController.SetPlayerID(player.playerID);
		}
	}

	public void OnPurchaseItem()
	{
		inventoryUI.TryPurchase();
	}

	public void OnCancelPurchase()
	{
		inventoryUI.OnCancelPurchase();
	}

	protected string PurchaseTextForItem(string itemName, int itemCost)
	{
		// The localized form must contain {0} for the item name and {1} for the cost.
		string st = Localization.Get("PURCHASE_FORM");
		st = st.Replace("{0}", itemName);
		st = st.Replace("{1}", itemCost.ToString());
		return st;
	}
}

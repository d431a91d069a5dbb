/*
 * Passes a list of upgrades to a WeaponUpgradeInventorySaleUI bound to the player's inventory, and
 * ends the reward UI when the player leaves that screen. It also ends the UI when a purchase
 * leaves nothing on sale. isLoaded is always false, so this summary never reports itself loaded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class UIWeaponUpgradeSummary: UIMissionRewardSummary
{
    [SerializeField]
    protected WeaponUpgradeInventorySaleUI upgradesInventoryUI;

    void Start()
    {
        if (upgradesInventoryUI != null)
        {
            // Subscribed in Start and removed in OnDestroy, so purchases reach OnPurchaseDone only
            // while this object exists.
            upgradesInventoryUI.purchaseListeners += OnPurchaseDone;
        }
    }
    void OnDestroy()
    {
        if (upgradesInventoryUI != null)
        {
            upgradesInventoryUI.purchaseListeners -= OnPurchaseDone;
        }
    }

    public void ShowUpgrades(List<Pair<GenericPerk, int>> upgrades)
    {
        if (upgradesInventoryUI != null)
        {
            // Expects player to be set; the inventory UI sells from that player's inventory, and
            // exiting it ends the reward.
            upgradesInventoryUI.playerInventory = player.inventory;
            upgradesInventoryUI.ShowUpgrades(upgrades);
            upgradesInventoryUI.SetExitCall(OnRewardAssignmentUIEnded);
        }
    }
    public override void ShowRewardAssigmentUI(bool isRewardForPerfectScore)
    {
        // Without a player, the reward finishes immediately; otherwise the UI waits for
        // ShowUpgrades.
        if (player == null)
        {
            OnRewardAssigmentUIDone();
            return;
        }
    }
    public override bool isLoaded
    {
        get
        {
            return false;
        }
    }

    #region implemented abstract members of MissionRewardSummary

    protected override void InternalSkipRewardLoading()
    {
    }
    protected IEnumerator WaitAndCall(float seconds, Action callOnEnd_)
    {
        yield return StartCoroutine(Yielders.WaitForRealTime(seconds));
        if (callOnEnd_ != null)
        {
            callOnEnd_();
        }
    }

    #endregion

    protected void OnPurchaseDone(InventoryOnSaleUI inventoryUI, ItemOnSale item)
    {
        // Ends the reward only when the purchase empties the sale list or no inventory UI is
        // given; otherwise the player keeps buying.
        if (inventoryUI == null || inventoryUI.itemsOnSale.Count == 0)
        {
            OnRewardAssignmentUIEnded();
        }
    }
}

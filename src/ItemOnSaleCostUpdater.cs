/*
 * Raises the price of one item each time it is sold by multiplying its cost factor in
 * GameSessionManager by costFactorPerPurchase. It subscribes to sales at Start and unsubscribes at
 * OnDestroy.
 */
using UnityEngine;

public class ItemOnSaleCostUpdater : MonoBehaviour
{
    #region Variables
    [SerializeField]
    protected ItemOnSale itemOnSale;
    [Tooltip("Cost factor applied after each purchase to the item")]
    [SerializeField]
    protected float costFactorPerPurchase = 1.1f;
    #endregion

    #region Monobehaviour
    protected void Start()
    {
        if (GameSessionManager.instanceAvailable)
        {
            GameSessionManager.instance.itemSoldListeners += OnItemPurchased;
        }
    }
    void OnDestroy()
    {
        if (GameSessionManager.instanceAvailable)
        {
            GameSessionManager.instance.itemSoldListeners -= OnItemPurchased;
        }
    }
    #endregion

    #region Callbacks
    protected void OnItemPurchased(ItemOnSale item, int playerID)
    {
        // Sales of other items and null items are ignored.
        if(item != itemOnSale || item == null)
        {
            return;
        }

        if (GameSessionManager.instanceAvailable)
        {
            GameSessionManager gameSessionManager = GameSessionManager.instance;
            float costFactor = gameSessionManager.CostFactorForItem(item);
            // The factor compounds: at 1.1, a factor of 1.0 becomes 1.1 after one sale and 1.21
            // after two.
            costFactor *= costFactorPerPurchase;
            gameSessionManager.ModifyCostFactorForItem(item, costFactor);
        }
    }
    #endregion
}

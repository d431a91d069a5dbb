using UnityEngine;

/// <summary>
/// A coin. The picker gets its amount, after coinListeners had the chance to change it; the coin
/// then goes back to the pool of its prefab.
/// </summary>
public class MoneyItem : PickableItem
{
    public delegate void CoinEvent(MoneyItem item, PlayerActionManager player);

    /// <summary>
    /// Raised for each player given the coin, before the money is added; listeners may change
    /// givenAmount.
    /// </summary>
    public static CoinEvent coinListeners;

    /// <summary>
    /// Value of the coin.
    /// </summary>
    public int amount = 1;

    /// <summary>
    /// The prefab whose pool this coin came from; without one the coin is destroyed.
    /// </summary>
    public GameObject moneyPrefabForPool;

    /// <summary>
    /// The money the current picker gets; reset to amount on every pickup.
    /// </summary>
    public int givenAmount { get; set; }

    /// <summary>
    /// Called once the coin was placed and pushed out; the vanish timer starts again.
    /// </summary>
    public void OnMoneyThrown()
    {
        currentTime = 0.0f;
        flyingToPlayer = false;
        playerFlyingTo = null;

        if (itemAnimator != null && itemAnimator.isActiveAndEnabled)
        {
            itemAnimator.SetTrigger(hashed_TR_Initialized);
        }
    }

    public override void AssignToPlayer(PlayerActionManager player)
    {
        if (player == null)
        {
            return;
        }

        givenAmount = amount;

        if (coinListeners != null)
        {
            coinListeners(this, player);
        }

        player.money += givenAmount;
    }

    public override void DestroyItem()
    {
        if (moneyPrefabForPool == null)
        {
            base.DestroyItem();
            return;
        }

        EntityPool<MoneyItem>.GetPoolForGameObject(moneyPrefabForPool, poolSize: 3).Destroy(this);
    }
}

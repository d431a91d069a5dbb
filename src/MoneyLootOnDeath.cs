using UnityEngine;

/// <summary>
/// Drops amount in coins through the LootManager when its owner's Damageable dies. Destroying
/// this component cancels the drop.
/// </summary>
public class MoneyLootOnDeath : MonoBehaviour
{
    /// <summary>
    /// Money dropped; also read as the owner's worth.
    /// </summary>
    public int amount = 10;

    [SerializeField]
    protected Damageable damageable;

    [SerializeField]
    protected float repelForce = 3.0f;

    [SerializeField]
    protected bool randomDirections = false;

    void Start()
    {
        if (damageable == null)
        {
            damageable = GetComponentInParent<Damageable>();
        }

        if (damageable != null)
        {
            damageable.listeners += OnOwnerDead;
        }
    }

    void OnDestroy()
    {
        if (damageable != null)
        {
            damageable.listeners -= OnOwnerDead;
        }
    }

    protected void OnOwnerDead(Damageable damaged)
    {
        LootManager loot = LootManager.instance;
        if (loot == null || amount <= 0)
        {
            return;
        }

        loot.SpawnMoney(amount, transform.position, repelForce, randomDirections);
    }
}

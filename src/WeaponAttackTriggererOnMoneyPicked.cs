/*
 * Fires its weapon when the owning player picks up a coin. Start finds the player by walking up
 * the transform parents, subscribes to the global coin event, makes sure a critic damage component
 * exists, and disables the component so that only the event drives it. Each qualifying pickup
 * fires with a probability of ratio. The shot is aimed at a random living enemy or in a random
 * direction, and for that one attack the critics can optionally be forced from the coin value.
 */
using UnityEngine;

public class WeaponAttackTriggererOnMoneyPicked : WeaponAttackTriggerer
{
    [SerializeField]
    protected WeaponAddCriticDamage criticDamageProvider;

    protected Army army;
    [Tooltip("When attacking, should the critic factor/rate be updated with the value of the coin picked?")]
    [SerializeField]
    protected bool overrideCriticsWithMoneyValue = true;
    [Range(0, 1)]
    public float ratio = 0.5f;

    public PlayerActionManager player
    {
        get;
        set;
    }

    protected override void Start()
    {
        base.Start();

        if (player == null)
        {
            Transform parent = transform;
            // Walks from this transform up through its parents and stops at the first
            // PlayerActionManager, or at the root.
            do
            {
                player = parent.GetComponent<PlayerActionManager>();
                if (player != null) break;
                parent = parent.parent;
            }
            while (parent != null);
        }
        if (player != null)
        {
            if (player.army != null)
            {
                army = player.army;
            }
            // Subscribe to player money events
            MoneyItem.coinListeners += OnCoinPicked;
        }

        if (criticDamageProvider == null)
        {
            Reset();
        }
        // Disabling stops Unity's per-frame updates for this component, while the coin event still
        // calls OnCoinPicked.
        enabled = false;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        MoneyItem.coinListeners -= OnCoinPicked;
    }

    /// <summary>
    /// Unity also calls Reset in the editor when the component is added or reset. It reuses a
    /// WeaponAddCriticDamage already on the weapon or adds one, then binds it to the weapon.
    /// </summary>
    protected void Reset()
    {
        if (criticDamageProvider == null && weapon != null)
        {
            criticDamageProvider = weapon.GetComponent<WeaponAddCriticDamage>();
            if (criticDamageProvider == null)
            {
                criticDamageProvider = weapon.gameObject.AddComponent<WeaponAddCriticDamage>();
            }
            criticDamageProvider.UpdateWeapon(weapon);
        }
    }

    protected void OnCoinPicked(MoneyItem item, PlayerActionManager player_)
    {
        // Coins picked up by other players are ignored.
        if (player == null || player_ != player) return;
        if (item.givenAmount == 0) return;

        // Random.value lies in [0,1], so with a ratio of 0.5 about half of the pickups fire.
        if (Random.value > ratio) return;

        Damageable target = null;
        Vector3 randomCoinDirection = Vector3.one;
        System.Collections.Generic.List<Damageable> potentialDirections = null;
        if (army != null && army.enemyArmy != null)
        {
            potentialDirections = army.enemyArmy.damageablesAliveList;
        }
        if (potentialDirections == null || potentialDirections.Count == 0)
        {
            // With no enemies, target stays null and the aim uses a random point inside the unit
            // circle, which is not normalized.
            randomCoinDirection = Random.insideUnitCircle;
        }
        else
        {
            target = potentialDirections[Random.Range(0, potentialDirections.Count)];
            if (target != null)
            {
                // This is the direction from the coin to the chosen enemy, flattened to the XY
                // plane.
                randomCoinDirection = target.transform.position - item.transform.position;
                randomCoinDirection.z = 0;
                randomCoinDirection.Normalize();
            }
        }
        UpdateRotation(randomCoinDirection);

        // These values are saved so that the override below affects only this single attack.
        float previousRate = criticDamageProvider.rate;
        float previousFactor = criticDamageProvider.factor;

        if (overrideCriticsWithMoneyValue)
        {
            criticDamageProvider.rate = 1;
            // A rate of 1 makes the critic apply, with the coin amount as its factor.
            criticDamageProvider.factor = item.givenAmount;
        }

        // The charge time is the time since currentChargeTime for charge weapons, and 0 otherwise.
        Attack(chargeShot ? InGameTime.time - currentChargeTime : 0f, target);

        criticDamageProvider.rate = previousRate;
        criticDamageProvider.factor = previousFactor;
    }
}

/*
 * Heals the player for part of a hit taken, once the attacker who dealt it is reported as last hit
 * by this player. Applying subscribes to the player's damage event and to its
 * temporary-invincibility reactor. Each hit with a known attacker makes that attacker's Damageable
 * the single tracked one and stores the hit's damage. When the tracked attacker's listeners fire
 * and its last attacker is the player, health is restored from the stored damage and the level's
 * ratio, and tracking stops. Tracking is also dropped when the reactor reports itself disabled.
 */
using UnityEngine;

public class RecoverHealthPerk : GenericPerk
{
    [SerializeField]
    protected float baseRatioRecovered = 0.5f;
    [SerializeField]
    protected float additionalRatioPerlLevel = 0.25f;

    /// <summary>
    /// The one attacker currently watched. A newer hit with a known attacker replaces it.
    /// </summary>
    protected Damageable attackerDamageable;
    protected float ratioRecovered;
    /// <summary>
    /// Damage of the hit that set the watched attacker. It is the base of the heal.
    /// </summary>
    protected int damageReceived;

    protected Transform playerTransform;
    protected Damageable playerDamageable;
    protected DR_TemporaryInvincible invincibleReactor;

    protected void OnDestroy()
    {
        if(playerDamageable != null)
        {
            playerDamageable.listenersDamage -= OnPlayerDamaged;
        }
        if(invincibleReactor != null)
        {
            invincibleReactor.listeners -= OnInvincibilityChanged;
        }
        UnsubscribeFromAttacker();
    }

    public override string GetFormattedDescription(int level)
    {
        float formattedRatioRecovered = RatioForLevel(level) * 100.0f;
        return string.Format(localizedDescription, FormatStringForUI(string.Format("{0:0}%", formattedRatioRecovered), formattedRatioRecovered > 0)); 
    }
    
    protected override void CopyFrom(GenericPerk perk)
    {
        base.CopyFrom(perk);
        RecoverHealthPerk recoverHealthPerk = perk as RecoverHealthPerk;
        if(recoverHealthPerk != null)
        {
            this.baseRatioRecovered = recoverHealthPerk.baseRatioRecovered;
            this.additionalRatioPerlLevel = recoverHealthPerk.additionalRatioPerlLevel;
            this.ratioRecovered = recoverHealthPerk.ratioRecovered;
        }
    }

    protected override void InternalApplyToPlayer(PlayerActionManager player, int level)
    {
        // Clears listeners from any earlier application, so reapplying never registers them twice.
        if(playerDamageable != null)
        {
            playerDamageable.listenersDamage -= OnPlayerDamaged;
        }
        if(invincibleReactor != null)
        {
            invincibleReactor.listeners -= OnInvincibilityChanged;
        }
        UnsubscribeFromAttacker();

        playerDamageable = player.damageable;
        invincibleReactor = player.GetComponentInChildren<DR_TemporaryInvincible>();
        // Both the Damageable and the invincibility reactor are required. If either is missing,
        // nothing is subscribed and the player transform and ratio keep their old values.
        if(playerDamageable == null || invincibleReactor == null)
        {
            return;
        }

        playerDamageable.listenersDamage += OnPlayerDamaged;
        invincibleReactor.listeners += OnInvincibilityChanged;

        this.playerTransform = player.transform;
        this.ratioRecovered = RatioForLevel(level);
    }

    protected void OnInvincibilityChanged(DR_TemporaryInvincible reactor)
    {
        // Only the reactor being disabled matters. While it is enabled, the current attacker stays
        // tracked.
        if(!reactor.enabled)
        {
            UnsubscribeFromAttacker();
        }
    }

    protected void OnPlayerDamaged(Damageable damaged, int amount, Vector3 impactPoint, Vector3 damageDirection)
    {
        if(damaged.lastAttacker == null)
        {
            return;
        }

        // Detaches the old attacker before switching, so it can no longer trigger a heal.
        if(attackerDamageable != null)
        {
            attackerDamageable.listeners -= OnAttackedDead;
        }

        attackerDamageable = damaged.lastAttacker.GetComponent<Damageable>();
        // An attacker without a Damageable cannot be watched, and the stored damage is then left
        // as it was.
        if(attackerDamageable != null)
        {
            attackerDamageable.listeners += OnAttackedDead;
            damageReceived = amount;
        }
    }

    protected void OnAttackedDead(Damageable damaged)
    {
        Transform lastAttacker = damaged.lastAttacker;
        // The watched Damageable's listeners may fire for any event. The heal depends only on its
        // last attacker being this player.
        if(lastAttacker != null && lastAttacker == playerTransform)
        {
            RecoverHealth();
        }

        // Runs whether or not a heal happened, so each tracked attacker gives at most one heal.
        UnsubscribeFromAttacker();
    }

    protected void RecoverHealth()
    {
        if(playerDamageable == null || playerDamageable.isDead)
        {
            return;
        }

        // Rounded up: 15 damage at ratio 0.5 gives 7.5, which restores 8.
        int healthRecovered = Mathf.CeilToInt(damageReceived * ratioRecovered);
        playerDamageable.ModifyHealth(healthRecovered, playerTransform);
    }

    protected float RatioForLevel(int level)
    {
        // Level 0 or below heals nothing. With the defaults, level 1 gives 0.5 and level 3 gives
        // 0.5 + 2 × 0.25 = 1.0.
        if(level <= 0)
        {
            return 0f;
        }
        return baseRatioRecovered + (level - 1) * additionalRatioPerlLevel;
    }

    protected void UnsubscribeFromAttacker()
    {
        if(attackerDamageable == null)
        {
            return;
        }

        attackerDamageable.listeners -= OnAttackedDead;
        attackerDamageable = null;
    }
}

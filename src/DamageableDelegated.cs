/*
 * Stands in for another Damageable: it mirrors that one's health and team, dies when it dies, and
 * forwards position-based damage to it.
 */
using UnityEngine;
using System.Collections.Generic;

public class DamageableDelegated : Damageable {

    public Damageable mainDamageable;

    /// <summary>
    /// mainDamageable must be assigned by Start. The health copy goes through the setter, so it is
    /// clamped to this component's own initialHealth.
    /// </summary>
    void Start() {
        mainDamageable.listenersDamage += OnMainDamaged;
        mainDamageable.listeners += OnMainDead;
        health = mainDamageable.health;
        teamID = mainDamageable.teamID;
    }

    void OnDestroy()
    {
        if (mainDamageable != null)
        {
            mainDamageable.listenersDamage -= OnMainDamaged;
            mainDamageable.listeners -= OnMainDead;
        }
    }

    protected void OnMainDamaged(Damageable damageable_, int amount, Vector3 position, Vector3 damageDirection) {
        // Health follows the main damageable on every damage event, including negative ones from
        // healing.
        health = damageable_.health;
    }

    protected void OnMainDead(Damageable damageable_) {
        ResolveDeath();
    }

    /// <summary>
    /// The shorter attacker-only overload also ends up here. The direction overload, projectile
    /// hits and raw damage still act on this component.
    /// </summary>
    public override int ReceiveDamage(Damage[] damages, List<Damage> additionalDamages, TeamID attackingTeam, Vector3 fromPosition, Transform attacker, float damageFactor = 1) {
        return mainDamageable.ReceiveDamage(damages, additionalDamages, attackingTeam, fromPosition, attacker, damageFactor);
    }

}

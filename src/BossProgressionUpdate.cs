/*
 * Strengthens each newly created boss by the number of bosses already killed this session, using
 * its prefab from TroopManager as the base. Health grows by a share of the prefab's initial health
 * per kill. Weapon damage grows by a per-kill factor of each base amount, plus a fixed amount per
 * kill spread across the weapon's damage entries. The first boss, with no kills recorded, is left
 * unchanged.
 */
using UnityEngine;

public class BossProgressionUpdate : MonoBehaviour {

    [Tooltip("Increments damage of weapons by a fixed amount")]
    [SerializeField] protected int damageIncrementAmount = 0;
    [Tooltip("Factor for the initial health incremented per boss type")]
    [SerializeField] protected float healthIncrementPerBoss = 0.25f;
    [Tooltip("Increments damage of weapons by a factor")]
    [SerializeField] protected float damageIncrementFactor = 0.05f;

    void Start() {
        TroopManager.instance.bossCreatedListeners += OnBossCreated;
    }

    void OnDestroy() {
        if (TroopManager.instanceAvailable) {
            TroopManager.instance.bossCreatedListeners -= OnBossCreated;
        }
    }

    private void OnBossCreated(Troop troop) {
        if (troop == null) {
            return;
        }

        var session = GameSessionManager.instance;
        if (session == null) {
            return;
        }
        int bosses = session.bossesKilled;

        if (bosses == 0) {
            return;
        }

        // Increments are computed from the prefab's values, not the live troop's.
        var baseTroop = TroopManager.instance.GetPrefabForTroopType(troop.type);

        if (baseTroop == null) {
            return;
        }

        var damageable = troop.damageable;
        if (damageable != null) {
            var damageableBase = baseTroop.damageable;
            if (damageableBase != null) {
                // For example, prefab health 100 with 2 kills and 0.25 per boss gives 50, which is
                // added to both the maximum and the current health.
                int newHealth = Mathf.RoundToInt(damageableBase.initialHealth * bosses * healthIncrementPerBoss);
                damageable.ModifyInitialHealth(newHealth);
                damageable.ModifyCurrentHealth(newHealth);
            }
        }

        if (damageIncrementAmount != 0 || !Mathf.Approximately(damageIncrementFactor, 0)) {
            
            // Instance weapons are paired with prefab weapons by their order in the hierarchy.
            var weaponsBase = baseTroop.GetComponentsInChildren<Weapon>();
            var weapons = troop.GetComponentsInChildren<Weapon>();
            for (int i = 0; i < weapons.Length; i++) {
                var weaponBase = weaponsBase[i];
                if (weaponBase == null) {
                    continue;
                }
                var damagesBase = weaponBase.damages;
                if (damagesBase.Length == 0) {
                    continue;
                }

                var weapon = weapons[i];
                var damages = weapon.damages;

                // The fixed increment for all kills is split evenly over the entries, and the
                // fractional remainder is carried forward so the whole parts add up to the total.
                // With 1 kill, amount 2 and three entries, perDamage is about 0.667 and the
                // entries get 0, 1 and 1.
                float perDamage = (float)(bosses) * damageIncrementAmount / damagesBase.Length;
                float residual = perDamage;
                for (int j = 0; j < damagesBase.Length; j++) {
                    var damageBase = damagesBase[j];

                    int incremntRest = Mathf.FloorToInt(residual);
                    residual -= incremntRest;
                    residual += perDamage;

                    // Float error can leave a value like 0.9999 where a whole unit is due; it is
                    // snapped to 1.001 so the next entry still receives that unit.
                    if (residual - Mathf.Floor(residual) >= 0.999f) {
                        residual = Mathf.Floor(residual) + 1.001f;
                    }

                    int originalValue = damageBase.amount;
                    // The factor is rounded per kill before multiplying by the kill count. Base 20
                    // with factor 0.05 and 2 kills gives 20 + 2×1, plus this entry's share of the
                    // fixed increment.
                    damages[j].amount = originalValue + bosses * Mathf.RoundToInt(originalValue * damageIncrementFactor) + incremntRest;
                }
            }
        }
    }

}

/*
 * Keeps one scene-persistent modifier that lowers boss health. Each `Attach` call deepens the
 * reduction. When `TroopManager` reports a new boss, the boss's initial and current health change
 * by its prefab's initial health times `currentFactor`. At session end the modifier unsubscribes,
 * destroys itself and clears the shared instance, so the next `Attach` starts over.
 */
using UnityEngine;

public class ModifyBossHealth : MonoBehaviour
{
    protected int timesApplied = 0;
    /// <summary>
    /// Shared by every copy of this component; only this instance subscribes and applies factors.
    /// </summary>
    protected static ModifyBossHealth instance;

    public float currentFactor { get; protected set; }
    public float healthFactor = -0.15f;
    public float additionalFactor = -0.15F;

    private void OnDestroy()
    {
        if(TroopManager.instanceAvailable)
        {
            TroopManager.instance.bossCreatedListeners -= OnBossCreated;
        }

        GameSessionManager.endListeners -= ResetModifier;
    }

    public void Attach()
    {
        if (instance == null)
        {
            // The first `Attach` builds a fresh holder that copies this component's factors, then
            // forwards the call to it.
            GameObject holder = new GameObject("BossHealthModifier");
            instance = holder.AddComponent<ModifyBossHealth>();
            instance.additionalFactor = additionalFactor;
            instance.healthFactor = healthFactor;

            instance.timesApplied = 0;
            instance.currentFactor = 0;
        }

        if (instance != this)
        {
            // A component that is not the instance changes nothing itself; only the instance's own
            // factors are used.
            instance.Attach();
            return;
        }

        if (timesApplied == 0)
        {
            // With the defaults, the factor is -0.15 after the first attach, -0.30 after the
            // second and -0.45 after the third.
            currentFactor = healthFactor;
            TroopManager.instance.bossCreatedListeners += OnBossCreated;
            GameSessionManager.endListeners += ResetModifier;
            // Keeps the modifier across scene loads until `ResetModifier` runs at session end.
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            currentFactor += additionalFactor;
        }

        timesApplied++;
    }

    private void ResetModifier()
    {
        if (TroopManager.instanceAvailable)
        {
            TroopManager.instance.bossCreatedListeners -= OnBossCreated;
        }
        GameSessionManager.endListeners -= ResetModifier;

        currentFactor = 0;
        Object.Destroy(gameObject);

        // Cleared last so a later `Attach` creates a new holder.
        instance = null;
    }

    private void OnBossCreated(Troop troop)
    {
        if (troop == null)
            return;

        Damageable d = troop.damageable;
        if (d != null)
        {
            Troop troopInfo = TroopManager.instance.GetPrefabForTroopType(troop.type);
            if(troopInfo != null)
            {
                Damageable info = troopInfo.damageable;
                if (info != null)
                {
                    // The prefab's health is the base, not the spawned boss's. Example: prefab
                    // health 1000 and factor -0.3 give -300 to both initial and current health.
                    int factor = Mathf.RoundToInt(info.initialHealth * currentFactor);
                    d.ModifyInitialHealth(factor);
                    d.ModifyCurrentHealth(factor);
                }
            }
        }
    }
}

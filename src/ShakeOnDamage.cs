/*
 * Shakes the main camera through Shake.ScreenDamageShake when the Damageable dies, and on every
 * hit too unless onDeathOnly is set. If no Damageable is assigned, one is looked up among the
 * children.
 */
using UnityEngine;

public class ShakeOnDamage : MonoBehaviour
{
    public Damageable damageable;
    public bool onDeathOnly = true;
    public float maxDamage = 15f;
    public float shakeIntensity = 1.0f;

    private void Start()
    {
        if (damageable == null)
        {
            damageable = GetComponentInChildren<Damageable>();
        }

        if (damageable != null)
        {
            damageable.listeners += OnEntityDead;            
            if (!onDeathOnly)
            {
                damageable.listenersDamage += OnEntityDamaged;
            }
        }
    }

    private void OnDestroy()
    {
        if (damageable != null)
        {
            damageable.listenersDamage -= OnEntityDamaged;
            damageable.listeners -= OnEntityDead;
        }
    }

    protected void OnEntityDamaged(Damageable damaged, int amount, Vector3 position, Vector3 damageDirection)
    {
        if (amount <= 0)
        {
            return;
        }

        // Mathf.Lerp clamps t to 0–1, so hits at or above maxDamage shake at full shakeIntensity;
        // 5 damage of 15 at intensity 1 gives about 0.33.
        float magnitude = Mathf.Lerp(0, shakeIntensity, amount / maxDamage);
        Shake.ScreenDamageShake(magnitude);
    }

    protected void OnEntityDead(Damageable damaged)
    {
        Shake.ScreenDamageShake(shakeIntensity);
    }
}

/*
 * Plays FMOD events for a Damageable: a hit sound for each damage event with a positive amount,
 * and a death sound when its death listeners fire. When no damageable is assigned, one is looked
 * up from the root object, both in the editor's Reset and again at Start.
 */
using GARNOVO.FMODExtensions;
using UnityEngine;

public class DamageableSounds : MonoBehaviour {

    [SerializeField] protected Damageable damageable;

    [SerializeField] protected FMODEventWrapper hitEvent;
    [SerializeField] protected FMODEventWrapper deadEvent;

    protected virtual void Start() {
        // Reset is called here as well, so a damageable missing at runtime is looked up before
        // subscribing.
        Reset();

        if (damageable != null) {
            damageable.listeners += OnEntityDead;
            damageable.listenersDamage += OnEntityHit;
        }

        hitEvent.Initialize(transform);
        deadEvent.Initialize(transform);
    }

    void Reset() {
        if (damageable == null) {
            ReassignDamageable();
        }
    }

    [ContextMenu("Reassign damageable")]
    protected void ReassignDamageable() {
        // Called on the root transform, so the search covers only the root object itself.
        damageable = transform.root.GetComponentInParent<Damageable>();
    }

    protected virtual void OnDestroy() {
        if (damageable != null) {
            damageable.listeners -= OnEntityDead;
            damageable.listenersDamage -= OnEntityHit;
        }

        if (hitEvent != null) {
            hitEvent.Stop();
        }
    }

    protected void OnEntityHit(Damageable damaged, int amount, Vector3 impactPoint, Vector3 damageDirection) {
        // Healing arrives as a negative amount and rejected hits as 0; neither of these plays the
        // hit sound.
        if (amount <= 0) {
            return;
        }
        if (hitEvent != null) {
            hitEvent.Start();
        }
    }

    protected virtual void OnEntityDead(Damageable damaged) {
        if (deadEvent != null) {
            deadEvent.Start(true);
        }
    }

}

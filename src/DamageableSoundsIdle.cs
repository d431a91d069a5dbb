/*
 * Adds an idle sound that runs while the damageable is alive. It is stopped on death, started
 * again by Update when the damageable is alive once more, and has its position refreshed every
 * frame.
 */
using GARNOVO.FMODExtensions;
using UnityEngine;

public class DamageableSoundsIdle : DamageableSounds {

    [SerializeField] protected FMODEventWrapper idleEvent;

    /// <summary>
    /// Starts true so the first Update that sees a living damageable starts the idle sound.
    /// </summary>
    protected bool wasDead = true;

    private bool idleInitialized;

    protected override void Start() {
        base.Start();
        idleEvent.Initialize(transform);
        idleInitialized = true;
    }

    protected void OnEnable() {
        // OnEnable runs before Start on the first activation, so the flag keeps the idle event
        // from starting before it is initialized.
        if (damageable != null && idleInitialized) {
            wasDead = damageable.isDead;
            if (!wasDead) {
                idleEvent.Start();
            }
        }
    }

    protected override void OnDestroy() {
        base.OnDestroy();

        if (idleEvent != null) {
            idleEvent.Stop();
        }
    }

    protected override void OnEntityDead(Damageable damaged) {
        base.OnEntityDead(damaged);
        wasDead = true;

        idleEvent.Stop();
    }

    void Update() {
        // There is no null check here, so a damageable must be found or assigned.
        if (!damageable.isDead) {
            if (wasDead) {
                idleEvent.Start();
            }
            wasDead = false;

            idleEvent.UpdatePosition();
        }
    }
}

/*
 * A troop whose health is a MetaDamageable made of spawned pole damageables. As that health falls,
 * the number of projectiles per shot follows a curve. It aims its weapon muzzle at a random enemy
 * damageable and picks a new one every secondsToSwitchTargets. Initialize rebuilds the meta health
 * from the poles and starts continuous fire. The damage listener turns lost health into a 0..1
 * ratio that drives both the projectile count and an animator blend.
 */
using System.Collections.Generic;
using UnityEngine;

public class ViciousVolt : Troop {
    protected MetaDamageable metaDamageable;

    /// <summary>
    /// Sampled with the ratio of lost health. 0 is untouched and 1 is dead, and the result is
    /// rounded to an integer projectile count.
    /// </summary>
    [TooltipAttribute("Value at 0 shows how many projectiles should be shot when at full life, at 1 when it is dead")]
    [SerializeField]
    protected AnimationCurve projectilesAtLifetime;
    protected ProjectilesWeapon projectilesWeapon;
    protected Transform weaponMuzzle;

    protected float nextTimeToChangeTarget;
    protected Damageable currentTarget;
    [SerializeField]
    protected List<ProxyToPole> polesProxies = new List<ProxyToPole>(4);

    [TooltipAttribute("When those seconds have passed, the current target is switched")]
    [SerializeField]
    protected float secondsToSwitchTargets = 5f;

    protected override void Start() {
        if (damageable != null) {
            // Subscribed before base.Start and removed again in OnDestroy.
            damageable.listenersDamage += OnTroopDamaged;
        }

        base.Start();
    }

    public override void Initialize() {
        base.Initialize();

        if (metaDamageable == null) {
            metaDamageable = damageable as MetaDamageable;
        }

        if (metaDamageable != null) {
            // Clearing the list first lets each Initialize re-add the poles without stacking
            // entries from an earlier call.
            metaDamageable.RemoveAllSubdamageables();
            metaDamageable.initialHealth = 0;
        }

        damageable.Initialize(false);

        foreach (ProxyToPole p in polesProxies) {
            InitializePole(p, metaDamageable);
        }

        if (weapon != null) {
            projectilesWeapon = weapon as ProjectilesWeapon;
            // Ratio 0 means full life, so the weapon starts with the curve's value at time 0.
            UpdateNumberOfProjectiles(0);
            weapon.AttackContinuous();

            if (projectilesWeapon != null) {
                weaponMuzzle = projectilesWeapon.weaponMuzzle;
            } else {
                weaponMuzzle = weapon.transform;
            }
        }
    }

    protected override void OnDestroy() {
        if (damageable != null) {
            damageable.listenersDamage -= OnTroopDamaged;
        }

        base.OnDestroy();
    }

    public override void UpdateCustom(float deltaTime, float timeScale) {
        base.UpdateCustom(deltaTime, timeScale);

        switch (troopState) {
            // The Idle state only waits; aiming and retargeting are skipped until it leaves that
            // state.
            case TroopState.Idle:
                Idle();
                return;
        }

        UpdateWeaponOrientation();

        // nextTimeToChangeTarget starts at 0, so the first non-idle update picks a target. With
        // secondsToSwitchTargets 5 and a pick at time 12.3, the next pick happens after 17.3.
        if (InGameTime.time > nextTimeToChangeTarget) {
            Army opposingArmy = Army.GetOpposingArmy(army.teamID);
            if (opposingArmy != null) {
                // RandomDamageable may yield null. UpdateWeaponOrientation then skips aiming until
                // the next pick.
                currentTarget = opposingArmy.RandomDamageable();
            }

            nextTimeToChangeTarget = InGameTime.time + secondsToSwitchTargets;
        }
    }

    protected void Idle() {
        // After two seconds idle it moves to Attacking.
        if (timeInState > 2f) {
            troopState = TroopState.Attacking;
        }
    }

    protected void UpdateWeaponOrientation() {
        if ((weaponMuzzle == null) || (currentTarget == null)) {
            return;
        }

        // Points the muzzle's local x axis at the target.
        weaponMuzzle.right = (currentTarget.transform.position - weaponMuzzle.position).normalized;
    }

    protected void OnPoleDestroyed(Damageable pole) {
        if (animator != null) {
            animator.SetTrigger(HashedParameters.TR_DESTROY);
        }
    }

    protected void OnTroopDamaged(Damageable damaged, int amount, Vector3 impactPoint, Vector3 damageDirection) {
        // A zero initial health would make the ratio below a division by zero. Zero damage changes
        // nothing.
        if ((amount == 0) || (damaged.initialHealth == 0)) {
            return;
        }

        float ratio = 1f;

        if (!damaged.isDead) {
            // For example, 30 health out of 120 gives 1 - 0.25 = 0.75. A dead troop keeps ratio 1.
            ratio = Mathf.Clamp01(1f - (float)damaged.health / (float)damaged.initialHealth);
        }

        UpdateNumberOfProjectiles(ratio);

        if (animator != null) {
            animator.SetFloat(HashedParameters.BLEND_IDLE, ratio);
        }
    }

    protected void UpdateNumberOfProjectiles(float ratio) {
        if (projectilesWeapon == null) {
            return;
        }

        // For example, a curve value of 2.6 gives 3 projectiles.
        int projectilesPerShoot = Mathf.RoundToInt(projectilesAtLifetime.Evaluate(ratio));

        projectilesWeapon.projectilesPerShot = projectilesPerShoot;

        WeaponClipLoader clipLoader = projectilesWeapon.clipLoader;
        if (clipLoader == null) {
            return;
        }

        // Keeps each clip batch equal to the projectiles fired per shot.
        clipLoader.usesPerBatch = projectilesPerShoot;
    }

    protected void InitializePole(ProxyToPole proxyToPole, MetaDamageable metaDamageable) {
        if (metaDamageable == null) {
            return;
        }

        // A pole is spawned only once.
        if (proxyToPole.damageable == null) {
            Damageable d = GARNOVO.GameObjectUtils.Instantiate<Damageable>(proxyToPole.prefab.gameObject, true, proxyToPole.proxy);
            proxyToPole.damageable = d;

            if (d != null) {
                // Snaps the spawned pole onto its proxy transform, which is its parent.
                d.transform.localPosition = GARNOVO.Math.Constants.V3_ZERO;
                d.transform.localRotation = Quaternion.identity;

                metaDamageable.AddSubdamageable(d);
                d.listeners += OnPoleDestroyed;
            }
        }

        // On later Initialize calls this re-adds the already spawned pole to the list that
        // Initialize just cleared.
        metaDamageable.AddSubdamageable(proxyToPole.damageable);

        if (proxyToPole.damageable != null) {
            proxyToPole.damageable.Initialize(false);
        }
    }

    [System.Serializable]
    public class ProxyToPole {
        public Transform proxy;
        public Damageable prefab;
        /// <summary>
        /// A property, so Unity does not serialize it. The spawned pole exists only at runtime.
        /// </summary>
        public Damageable damageable { get; set; }
    }
}

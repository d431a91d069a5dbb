using UnityEngine;
using GARNOVO.FMODExtensions;

/// <summary>
/// A thrown projectile that explodes in three cases. It explodes when it strikes a damageable
/// object fast enough, when it touches a layersToExplode object while moving quickly, or when its
/// lifetime ends. Explode damages every eligible Damageable within explosionRadius, shakes the
/// screen and calls DestroyOnImpact, which also plays the destroy event. While flying, Update feeds
/// the lifetime ratio to the animator and to the shot event's "Time" parameter. isExploding limits
/// each throw to one explosion, and canExplodeWithOriginalTarget spares the shooter until the
/// grenade has touched another Damageable.
/// </summary>
public class Grenade : ThrowingProjectile {
    [Header("Grenade specific")]
    public float explosionRadius = 1.25f;
    public float explosionShakeAmount = 25f;
    public float speedToExplodeOnCollision = 2f;
    protected bool isExploding;
    public LayerMask layersToExplode;
    protected Vector2 previousVelocity;
    protected bool canExplodeWithOriginalTarget;

    [SerializeField]
    protected FMODEventWrapper shotEvent;
    [SerializeField]
    protected FMODEventWrapper destroyEvent;
    protected FMODParameterWrapper lifeTimeParam;

    protected override void Awake() {
        base.Awake();
        shotEvent.Initialize(transform);
        destroyEvent.Initialize(transform);
        lifeTimeParam = shotEvent.GetParameter("Time");
    }

    protected void OnDisable() {
        if(shotEvent != null)
            shotEvent.Stop();
    }

    /// <summary>
    /// Left empty: impacts are handled by OnCollisionEnter2D and OnEntityHit instead.
    /// </summary>
    public override void CheckCollisions() {
        // No need to check concerning collisions
    }

    protected void OnCollisionEnter2D(Collision2D collision) {
        if (isExploding)
            return;
        if (!damageableLayerMask.ContainsObject(collision.gameObject))
            return;

        // With the default threshold of 2, a grenade rolling into an enemy at a relative speed of
        // 1.5 does not explode.
        if (collision.relativeVelocity.magnitude < speedToExplodeOnCollision)
            return;

        Transform shooterRoot = shooter == null ? null : shooter.root;

        // Collisions with anything under the shooter's root are ignored.
        if (shooter == null || collision.transform.root != shooterRoot) {
            OnCollisionAgainst(collision.gameObject.GetComponent<Damageable>());
            if (currentHitsBeforeDestruction <= 0) {
                return;
            }
        }
    }

    protected override void OnEntityHit(Transform other, Vector3 impactPosition, Vector3 impactNormal) {
        if (isExploding)
            return;

        if (!layersToExplode.ContainsObject(other.gameObject))
            return;

        // Compares against the velocity recorded in the last Update rather than the body's current
        // velocity.
        if (previousVelocity.magnitude > speedToExplodeOnCollision) {
            OnCollisionAgainst(other.GetComponent<Damageable>());
        }
    }
    
    protected override void Update () {
        base.Update ();
        if (this.rigidbody != null)
            previousVelocity = this.rigidbody.velocity;

        // Guards the division; for example, lifeTime 3 and currentLifeTime 1.5 give a ratio of
        // 0.5.
        if(lifeTime > 0){
            float ratio = currentLifeTime/lifeTime;
            if (animator != null) {
                animator.SetFloat(hashed_BT_LifeTime, ratio);
            }
            if (lifeTimeParam != null) {
                lifeTimeParam.SetValue(ratio);
            }
            shotEvent.UpdatePosition();
        }
    }

    public void OnCollisionAgainst(Damageable damageable) {
        if (damageable == null || damageable.isDead)
            return;

        // Until the flag is set, the shooter's own Damageable is ignored; the first contact with
        // any other live Damageable sets it, so later bounces can hit the shooter.
        if (!canExplodeWithOriginalTarget && damageable.transform == shooter)
            return;
        canExplodeWithOriginalTarget = true;

        // A teammate only sets off the grenade when both the target and the grenade allow friendly
        // fire.
        if (damageable.teamID == attackingTeam) {
            if (!damageable.friendlyFire || !allowFriendlyFire)
                return;
        }

        Explode();
    }

    public override void Shot (Vector3 direction_, float speed_, Transform shooter_, Damageable target) {
        if (this.rigidbody != null) {
            this.rigidbody.simulated = true;
        }
        shotEvent.Start(false);
        base.Shot (direction_, speed_, shooter_, target);
        // Cleared on every throw, after the base Shot call.
        canExplodeWithOriginalTarget = false;
        isExploding = false;
    }

    protected override void LifeTimeOver () {
        canExplodeWithOriginalTarget = true;
        Explode();
    }

    public void Explode () {
        if (isExploding)
            return;
        isExploding = true;
        shotEvent.Stop();
        if (this.rigidbody != null) {
            // Turning simulation off freezes the body and stops further physics collision
            // callbacks.
            this.rigidbody.simulated = false;
        }
        // Damage direction is the last recorded travel direction, or zero if the grenade was at
        // rest.
        Vector3 direction = (Vector3)previousVelocity.normalized;

        Collider2D[] colliders = Physics2D.OverlapCircleAll (this.transform.position, explosionRadius, damageableLayerMask.value);
        for (int index = 0; index < colliders.Length; ++index) {
            // The Damageable may sit on the collider's object or on one of its children.
            Damageable damageable = colliders[index].transform.GetComponentInChildren<Damageable>();
            if (damageable == null)
                continue;
            if ((damageable.teamID == attackingTeam && !allowFriendlyFire) || damageable.isDead)
                continue;
            HitTarget(damageable, damageable.transform.position, direction);
        }
        
        Shake.ScreenExplosionShake(explosionShakeAmount);
        DestroyOnImpact (transform.position, Vector3.up);
        if(this.transform != null)
            this.transform.rotation = Quaternion.identity;
    }
    protected override void DestroyOnImpact(Vector3 impactPosition, Vector3 impactNormal) {
        base.DestroyOnImpact(impactPosition, impactNormal);
        // The destroy sound starts after the base impact handling has run.
        destroyEvent.Start(false);
    }
    protected static int hashed_BT_LifeTime = Animator.StringToHash ("BT_LifeTime");
}

/*
 * A projectile that, on impact or at the end of its lifetime, applies OnEntityHit to every
 * collider in a circle, shakes the screen and plays an explosion event. If any hit object lies on
 * bigExplosionLayer, the animator gets the fierce impact trigger instead of the life-over trigger.
 * Without an animator, ImpactAnimationEnded is called at once.
 */
using UnityEngine;
using GARNOVO.FMODExtensions;
public class ExplosiveProjectile : Projectile {
    protected bool isExploding;
    [SerializeField]
    protected LayerMask bigExplosionLayer;
    public static readonly int hashed_TR_ImpactFierce = Animator.StringToHash("TR_ImpactFierce");
    public float explosionRadius = 1f;
    [SerializeField]
    protected FMODEventWrapper explodeEvent;
    protected Collider2D[] collidersHit = new Collider2D[0];
    [SerializeField]
    protected float explosionShakeAmount = 1f;

    protected override void Awake() {
        base.Awake();
        explodeEvent.Initialize(transform);
    }

    protected override void DestroyOnImpact(Vector3 impactPosition, Vector3 impactNormal) {
        // isExploding is set only while the hit loop runs and is cleared at its end, so it blocks
        // re-entry during that loop.
        if (isExploding == true)
            return;

        isExploding = true;
        Shake.ScreenExplosionShake(explosionShakeAmount);

        int mask = damageableLayerMask.value;
        // minDepth and maxDepth limit the overlap query to colliders within that Z depth range.
        collidersHit = Physics2D.OverlapCircleAll(impactPosition, explosionRadius, mask, minDepth, maxDepth);
        bool isBiggerExplosion = false;
        for (int index = 0; index < collidersHit.Length; ++index) {
            Transform target = collidersHit[index].transform;
            if (target == null)
                continue;
            if (isBiggerExplosion == false)
                isBiggerExplosion = bigExplosionLayer.ContainsObject(target.gameObject);
            // Each target's own position is passed as its hit point.
            OnEntityHit(target, target.position, impactNormal);
        }

        isExploding = false;
        if (explodeEvent != null)
            explodeEvent.Start(false);

        if (animator != null) {
            // Disabling the component stops its per-frame updates while it sits at the impact
            // point and the impact animation plays.
            enabled = false;
            this.transform.position = impactPosition;
            this.transform.rotation = Quaternion.identity;
            if (isBiggerExplosion) {
                animator.SetTrigger(hashed_TR_ImpactFierce);
            } else {
                animator.SetTrigger(HashedParameters.TR_LIFEOVER);
            }
        } else {
            ImpactAnimationEnded();
        }
    }

    protected override void LifeTimeOver() {
        // When the lifetime runs out, the projectile explodes where it is, with an upward normal.
        DestroyOnImpact(this.transform.position, Vector3.up);
    }
}

using UnityEngine;
using GARNOVO;

/// <summary>
/// Attach this script to a prefab so it behaves as a Landmine, which sets itself as a damager object after a delay when fired
/// </summary>
public class Landmine : Grenade
{
    public AreaRangeDetector targetsDetector;
    public bool                autoOrientate               = true      ;

    /// <summary>
    /// Maps onto the grenade's isExploding flag, inverted: an activated mine is one not yet
    /// exploding.
    /// </summary>
    public bool            isActivated
    {
        get{ return !isExploding; }
        set{ isExploding = !value;}
    }
    /// <summary>
    /// The grenade's lifetime end arms the mine instead of detonating it.
    /// </summary>
    protected override void LifeTimeOver()
    {
        EnableLandmine();
    }

    protected void EnableLandmine()
    {
        if (isActivated) return;

        isActivated = true;
    }

    /// <summary>
    /// Left empty so the mine does not use the grenade's collision check while flying; contact is
    /// handled by trigger events only.
    /// </summary>
    public override void CheckCollisions()
    {
        
    }

    public override void Shot(Vector3 direction_, float speed_, Transform shooter_, Damageable target)
    {
        base.Shot(direction_, speed_, shooter_, target);

        if(autoOrientate)
            transform.right = Vector3.right;

        // Each throw starts disarmed until the lifetime runs out.
        isActivated     = false;
    }

    protected void OnTriggerStay2D(Collider2D collider)
    {
        if (!isActivated) return;
        if (!LayerMaskExtensions.ContainsObject(damageableLayerMask, collider.gameObject)) return;


        Transform shooterRoot   = this.shooter == null ? null : this.shooter.root;
        // Anything sharing the shooter's root hierarchy is ignored; with no shooter every
        // damageable layer object triggers it.
        if (this.shooter == null || collider.transform.root != shooterRoot)
        {
            OnCollisionAgainst(collider.gameObject.GetComponent<Damageable>());
            if (currentHitsBeforeDestruction <= 0) return;
        }
    }

    /// <summary>
    /// Left empty so nearby entities are not hit through the grenade's entity-hit path; damage
    /// comes from the trigger path only.
    /// </summary>
    protected override void OnEntityHit(Transform other, Vector3 impactPosition, Vector3 impactNormal)
    {
        //dont hit the entity when near
    }
}

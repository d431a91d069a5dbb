using UnityEngine;

/// <summary>
/// A laser that, once shot, burns along its right side for burnSeconds: every damageInterval
/// seconds it damages the damageables on the beam, which ends at the first impassable collider
/// or at rangeDistance. The wielder aims it by turning its transform.
/// </summary>
public class LaserShotWeapon : RangedWeapon
{
    public float burnSeconds = 2f;
    public float damageInterval = 0.25f;
    public LayerMask impassableLayerMask;
    public LayerMask damageableLayerMask;
    public int maxTargetsDetected = 10;

    protected float burnTimeLeft;
    protected float timeToNextDamage;
    protected bool chargedShot;
    protected RaycastHit2D[] hits = new RaycastHit2D[0];

    /// <summary>
    /// True from the shot until the burn ends or the attack is stopped.
    /// </summary>
    public bool isBurning
    {
        get { return burnTimeLeft > 0f; }
    }

    protected override void Shot(float chargedRatio)
    {
        burnTimeLeft = burnSeconds;
        timeToNextDamage = 0f;
        chargedShot = chargedRatio >= 1f;
        enabled = true;
    }

    public override void StopAttack()
    {
        base.StopAttack();
        burnTimeLeft = 0f;
    }

    protected void Update()
    {
        if (!isBurning)
        {
            return;
        }

        float deltaTime = InGameTime.deltaTime;
        burnTimeLeft -= deltaTime;
        timeToNextDamage -= deltaTime;
        if (timeToNextDamage <= 0f)
        {
            timeToNextDamage = damageInterval;
            BurnAlongBeam();
        }
    }

    /// <summary>
    /// Damages the damageables whose colliders the beam crosses, skipping the wielder's own.
    /// </summary>
    protected void BurnAlongBeam()
    {
        Vector2 origin = transform.position;
        Vector2 direction = transform.right;
        float length = rangeDistance;
        RaycastHit2D wall = Physics2D.Raycast(origin, direction, length, impassableLayerMask.value);
        if (wall.collider != null)
        {
            length = wall.distance;
        }

        if (hits.Length != maxTargetsDetected)
        {
            hits = new RaycastHit2D[maxTargetsDetected];
        }

        int count = Physics2D.RaycastNonAlloc(origin, direction, hits, length, damageableLayerMask.value);
        Transform weaponRoot = transform.root;
        for (int i = 0; i < count; i++)
        {
            Transform hitTransform = hits[i].transform;
            if (hitTransform.root != weaponRoot)
            {
                DealDamage(hitTransform.GetComponent<Damageable>(), chargedShot);
            }
        }
    }
}

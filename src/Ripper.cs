/*
 * A troop that picks between two weapons by how close its nearest target is. The inherited weapon
 * serves as the slash weapon and hitWeapon as the close one. SetupAttack and each weapon callback
 * rerun CheckClosestTarget, which sets usingSlash and the animator's weapon index. The usingSlash
 * setter stops the outgoing weapon before swapping the weapon field. Only hitWeapon's enemy
 * reports reach the base class.
 */
using GARNOVO;
using UnityEngine;

public class Ripper : GenericTroop
{
    protected bool mUsingSlash;
    public bool usingSlash
    {
        get
        {
            return mUsingSlash;
        }
        protected set
        {
            // Assigning the current value is ignored, so a weapon is stopped only on a real
            // switch.
            if(mUsingSlash == value)
            {
                return;
            }

            mUsingSlash = value;
            if(mUsingSlash)
            {
                if(weapon != slashWeapon)
                {
                    weapon.StopAttack();
                }
                weapon = slashWeapon;
            }
            else
            {
                if(weapon != hitWeapon)
                {
                    weapon.StopAttack();
                }

                weapon = hitWeapon;
            }
        }
    }

    public Weapon hitWeapon;
    protected Weapon slashWeapon;

    public float slashShakeIntensity = 0.2f;
    public const int id_WeaponNone = 0;
    public const int id_WeaponCloseCombat = 1;
    public const int id_WeaponSlash = 2;
    public float maxDistanceForHit = 1.0f;

	// Use this for initialization
	protected override void Start ()
    {
        base.Start();
        slashWeapon = weapon;
        // This writes the field, not the property, so startup does no swap and no StopAttack. The
        // starting state matches weapon being the slash weapon.
        mUsingSlash = true;
        if(slashWeapon != null)
        {
            slashWeapon.weaponDelegate = this;
            slashWeapon.attackerAnimator = animator;
        }

        if (hitWeapon != null)
        {
            hitWeapon.weaponDelegate = this;
            hitWeapon.attackerAnimator = animator;
        }
    }

    protected override void SetupAttack(Damageable[] targets, int targetsDetected)
    {
        if(targetsDetected == 0)
        {
            return;
        }

        CheckClosestTarget(targets, targetsDetected);

        base.SetupAttack(targets,targetsDetected);
    }

    protected void CheckClosestTarget(Damageable[] targets, int targetsDetected)
    {
        // Gets the attack distance and determines whether to hit or slash
        float closestDist = float.MaxValue;

        for (int i = 0; i < targetsDetected; i++)
        {
            Damageable enemy = targets[i];
            if (enemy == null)
            {
                continue;
            }

            // Compares squared distances, and maxDistanceForHit is squared below to match. For
            // example, a target offset (0.6,0.8) gives 1.0, which is not above 1.0 squared, so the
            // close hit is chosen. If every entry is null, closestDist stays float.MaxValue and
            // slash is chosen.
            float distSqr = (enemy.transform.position - transform.position).sqrMagnitude;
            if (distSqr < closestDist)
            {
                closestDist = distSqr;
            }
        }

        float maxDistForHitSqr = maxDistanceForHit * maxDistanceForHit;
        if (closestDist > maxDistForHitSqr)
        {
            usingSlash = true;
        }
        else
        {
            usingSlash = false;
        }

        // Update animator
        if(usingSlash)
        {
            animator.SetInteger(HashedParameters.I_WEAPON, id_WeaponSlash);
        }
        else
        {
            animator.SetInteger(HashedParameters.I_WEAPON, id_WeaponCloseCombat);
        }
    }

    public override void EnableAttackWithAnimation()
    {
        base.EnableAttackWithAnimation();
        Shake.StartCameraShake(slashShakeIntensity);
    }

    public override void OnWeaponReady(Weapon weapon_)
    {
        // Only the active weapon triggers a re-check, and only while it still has targets. Attack
        // and target-death events route here too, so the choice is refreshed after each one.
        if(weapon_ == weapon && weapon.HasTargetsAvailable(true))
        {
            CheckClosestTarget(weapon.rangeDetector.targets, weapon.rangeDetector.targetsDetected);
        }
    }

    public override void OnWeaponAttacked(Weapon weapon_)
    {
        OnWeaponReady(weapon_);
    }

    public override void OnWeaponTargetDead(Weapon weapon_)
    {
        OnWeaponReady(weapon_);
    }

    public override void OnWeaponEnemiesAvailable(Weapon weapon, Damageable[] targets, int numberOfTargets)
    {
        if(weapon == hitWeapon)
        {
            base.OnWeaponEnemiesAvailable(weapon, targets, numberOfTargets);
        }
    }
}

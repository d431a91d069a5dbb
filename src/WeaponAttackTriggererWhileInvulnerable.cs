/*
 * Attacks continuously while the owner is temporarily invincible. It subscribes to the
 * invincibility reactor found under the root. On each change it enables the weapon and starts
 * continuous attack when the reactor is enabled, or stops the attack when it is not.
 */
using UnityEngine;

public class WeaponAttackTriggererWhileInvulnerable : WeaponAttackTriggerer
{
    public DR_TemporaryInvincible invincibleReactor
    {
        get;
        set;
    }

    protected override void Start()
    {
        base.Start();
        if (invincibleReactor == null)
        {
            invincibleReactor = transform.root.GetComponentInChildren<DR_TemporaryInvincible>();
        }
        if (invincibleReactor != null)
        {
            invincibleReactor.listeners += OnInvincibilityChanged;
        }
    }

    protected override void OnDestroy()
    {
        if (invincibleReactor != null)
        {
            invincibleReactor.listeners -= OnInvincibilityChanged;
        }
        base.OnDestroy();
    }

    private void OnInvincibilityChanged(DR_TemporaryInvincible reactor)
    {
        // The reactor's enabled flag is taken as the invincible state.
        bool isInvincible = reactor.enabled;
        weapon.enabled = isInvincible;
        canAttack = isInvincible;
        if (isInvincible)
        {
            bool willShoot = true;
            float chargeTime = weapon.chargeTime;
            if (triggererDelegate != null)
            {
                // The delegate can cancel the attack and change the charge time; the changed value
                // is written back to the weapon before attacking.
                willShoot = triggererDelegate.OnWeaponWillAttack(this, weapon, null, ref chargeTime);
            }
            if (!willShoot) return;

            weapon.chargeTime = chargeTime;
            weapon.AttackContinuous();
        }
        else
        {
            weapon.StopAttack();
        }
    }
}

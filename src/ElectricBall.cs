using UnityEngine;
using GARNOVO;
using GARNOVO.FMODExtensions;

/// <summary>
/// Custom logic for ball that creates damage to everything that touches it when it is flying by side of the play area
/// </summary>
public class ElectricBall : Troop 
{
    /// <summary>
    /// Effect shown when damage was done
    /// </summary>
    [Tooltip("Shows an effect when damage is done")]
    [SerializeField]
    protected Animator electrocutionAnimator;

    public override void Initialize()
    {
        // Stops the damage listener from being added more than once if Initialize is called again.
        if (isInitialized)
        {
            return;
        }

        base.Initialize();

        if (weapon != null)
        {
            weapon.damageListeners += OnDamageDone;
        }
    }

    protected override void SetupAttack(Damageable[] targets, int targetsDetected)
    {
        // Nothing happens on an empty detection. Otherwise it fires a single Attack per call, not
        // a continuous one.
        if (targetsDetected == 0)
        {
            return;
        }

        //For this troops the weapon does not require attack continuous, so just call it once and it is done
        if (weapon != null)
        {
            weapon.Attack();
        }
    }

    protected void OnDamageDone(Weapon weapon, Damageable damageable, int amount)
    {
        //Show electrocution effect
        if (amount == 0)
        {
            // Only hits that dealt damage show the effect. It reuses the weapon's attack trigger
            // hash on this animator.
            return;
        }

        if (electrocutionAnimator == null)
        {
            return;
        }

        electrocutionAnimator.SetTrigger(Weapon.hashedTriggerAttack);
    }
}

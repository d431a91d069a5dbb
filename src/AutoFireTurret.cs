/*
 * Defines shared integer troop states and a turret that fires from them. Initialize registers the
 * turret as its weapon's delegate, and UpdateCustom sends each frame to Idle, ChargingAttack or
 * Attack. With autoShoot the turret ignores detected targets and loops through ChargingAttack,
 * Attacking and Idle, starting to charge again when OnWeaponReady fires. Otherwise SetupAttack,
 * driven by target detection, chooses between charging first and attacking at once.
 */
using UnityEngine;

/// <summary>
/// Values 100 to 102 are reused by several names, so names with equal values cannot be told apart
/// at runtime, and only one of them may label a case in a single switch.
/// </summary>
public class TroopState
{
	public const int ChargingAttack = 100;
	public const int Slash = 101;
	public const int ReleasingToExplode = 101;
	public const int Repairing = 102;
	public const int ReleasingVictim = 100;
	public const int Call = 100;
	public const int Shield = 101;
	public const int Puke = 102;
	public const int Torpedo = 101;
	public const int Idle = 0;
	public const int Moving = 1;
	public const int Chasing = 2;
	public const int Attacking = 3;
	public const int WaitingEndOfAttack = 4;
	public const int Dying = 5;
	public const int Limbo = 6;
	public const int GoingToStartPosition = 7;
	public const int Jumping = 8;
	public const int ShowingPath = 101;
	public const int Rising = 100;
	public const int WaitingBeforeAttack = 101;
}

public class AutoFireTurret : Troop
{
	/// <summary>
	/// Shoot as soon as it can, without waiting for players in the arc?
	/// </summary>
	[Tooltip("Shoot as soon as it can, without waiting for players in the arc?")]
	[SerializeField]
	protected bool autoShoot;
	/// <summary>
	/// Shoots after charging, or immediately (set to false)?
	/// </summary>
	[Tooltip("Shoots after charging, or immediately (set to false)?")]
	[SerializeField]
	protected bool waitToChargeShots;
	[SerializeField]
	protected bool attackContinuous;

    /// <summary>
    /// Should be destroyed when dead?
    /// </summary>
    [Tooltip("Should be destroyed when dead?")]
    [SerializeField]
    protected bool destroyOnDeath = true;

    #region Overridden

    public override void Initialize()
	{
		if(isInitialized)
		{
			return;
		}

		base.Initialize();

        if(weapon != null)
		{
			weapon.weaponDelegate = this;
			weapon.attackerAnimator = animator;

			if(autoShoot)
			{
				// Auto-shooting turrets start charging right after initialization instead of
				// waiting for targets.
				troopState = TroopState.ChargingAttack;
			}
		}

        UpdateAnimator(true);
    }

    protected override void UpdateAnimator(bool changedState_ = false)
    {
        if(animator == null || !animator.isActiveAndEnabled)
        {
           return;
        }
    }

	public override void UpdateCustom(float deltaTime, float timeScale)
	{
		base.UpdateCustom(deltaTime, timeScale);
		
		switch(troopState)
		{
			case TroopState.Idle:
				Idle();
				break;
			case TroopState.ChargingAttack:
				ChargingAttack();
				break;
			case TroopState.Attacking:
				Attack();
				break;
		}
	}

	#endregion Overridden

	#region States

	protected void Idle()
	{
		if (changedState)
		{
			if(weapon != null)
			{
				weapon.PerformLastAttack();
			}
		}
    }

	void ChargingAttack()
	{
		// Charge grows with the time spent in this state, and the shot is released once the weapon
		// reports itself charged.
		weapon.chargeTime = timeInState;
		if(weapon.isCharged)
		{
			weapon.Attack(weapon.chargeTime, null);
            troopState = TroopState.Attacking;
        }
	}

	void Attack()
	{
		// The attack is issued only on the frame the state is entered; after that the state just
		// waits for the weapon to stop being ready.
		if(changedState)
		{
			if(attackContinuous)
			{
				weapon.AttackContinuous();
			}
			else
			{
				weapon.Attack(weapon.timeToCharge, null);
			}
		}

		if(!weapon.isReady)
		{
			troopState = TroopState.Idle;
		}
	}

	protected override void DestroyTroop()
	{
		// With destroyOnDeath false the dead turret is left in place.
		if(destroyOnDeath)
		{
			TroopManager.instance.DestroyTroop(this, true);
		}
	}

	#endregion States

	protected override void SetupAttack(Damageable[] targets, int targetsDetected)
	{
		// Detections are ignored when auto-shooting or when no target was found. Otherwise a
		// charged shot is queued, or a continuous attack starts at the first target unless one is
		// already running.
		if(autoShoot)
		{
			return;
		}

		if(targetsDetected == 0)
		{
			return;
		}

		if(waitToChargeShots)
		{
			troopState = TroopState.ChargingAttack;
		}
		else if(troopState != TroopState.Attacking)
		{
			troopState = TroopState.Attacking;
			if(weapon != null)
			{
				weapon.AttackContinuous(targets[0]);
			}
		}
	}
	
	public override void OnWeaponReady(Weapon weapon_) 
	{
		if(autoShoot)
		{
			// Under autoShoot a ready weapon restarts charging, which closes the firing loop.
			troopState = TroopState.ChargingAttack;
		}
		else
		{
			base.OnWeaponReady(weapon_);
		}
	}
	
	public override void OnWeaponEnemiesAvailable(Weapon weapon, Damageable[] targets, int numberOfTargets) 
	{
		if(autoShoot)
		{
			return;
		}

		base.OnWeaponEnemiesAvailable(weapon, targets, numberOfTargets);
	}
}

/*
 * Boss troop that cycles between idling, wandering, close combat, a charged slash aimed at a
 * random enemy, and a reinforcement call that also regenerates health. UpdateCustom sends each
 * frame to a state handler. Cooldowns kept in timeLastCall and timeLastSlash decide when Idle or
 * Moving breaks off into calling (TroopState.ChargingAttack) or slashing; the call is checked
 * first, so it wins when both are due. Each call starts the next wave of the assigned room's
 * generators, which are set to cycle waves.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BloodyBob : Troop, IRoomModifier
{
	public const int id_WeaponNone = 0;
	public const int id_WeaponCloseCombat = 1;
	public const int id_WeaponSlash = 2;

	public float secondsIdle = 2;
	/// <summary>
	/// Seconds chasing and moving along the room
	/// </summary>
	[Tooltip("Seconds chasing and moving along the room")]
	public float activityTime = 10;
	public float secondsRegenerating = 4;
	public float healthRegeneratedPerSecond = 50;
	/// <summary>
	/// Seconds between consecutive uses of the whole screen slash weapon
	/// </summary>
	[Tooltip("Seconds between consecutive uses of the whole screen slash weapon")]
	public float secondsBetweenSlashes = 10;
	public float secondsBetweenCalls = 20;
	/// <summary>
	/// Seconds tracking the enemy before shooting the slash
	/// </summary>
	[Tooltip("Seconds tracking the enemy before shooting the slash")]
	public float slashTrackingTime = 1;

	public Weapon slashWeapon;

	protected Weapon hitWeapon;
	
	protected float cumulativeHealthRegenerated;
	protected float timeLastSlash;
	protected float timeLastCall;

	protected Transform enemyTracked;

    [SerializeField]
    protected GARNOVO.FMODExtensions.FMODEventWrapper screamEvent;
    protected GARNOVO.FMODExtensions.FMODParameterWrapper screamParam;
    protected EnemyGenerator[] enemyGenerators = new EnemyGenerator[0];

    [SerializeField]
    protected Room room; 

	/// <summary>
	/// Switching to a different weapon first stops the current one's attack; assigning the same
	/// weapon does nothing.
	/// </summary>
	public Weapon currentWeapon
	{
		get
		{
			return weapon;
		}
		set
		{
			if(weapon == value)
			{
				return;
			}		

			if(weapon != null)
			{
				weapon.StopAttack();
			}

			weapon = value;
		}
	}

	#region Overridden

	protected override void Start()
	{ 
		base.Start();

		if(slashWeapon != null)
		{
			slashWeapon.attackerAnimator = animator;
		}

        screamEvent.Initialize(transform);
        screamParam = screamEvent.GetParameter("Time");
    }

    protected void OnDisable()
    {
        if(screamEvent != null)
        {
            screamEvent.Stop();
        }
    }

	public override void Initialize()	
	{
		if(isInitialized)
		{
			return;
		}

		if(hitWeapon == null)
		{
			// The weapon set up by the base class becomes the close-combat weapon, and it is
			// captured only once.
			hitWeapon = weapon;
		}
		currentWeapon = hitWeapon;		
		if(hitWeapon != null)
		{
			hitWeapon.weaponDelegate = this;
		}
		
		// Both cooldowns start at initialization, so the first call and the first slash each wait
		// their full interval.
		timeLastCall = InGameTime.time;
		timeLastSlash = timeLastCall;

        if(room != null)
        {
            enemyGenerators = room.generators;
            for(int i = 0; i < enemyGenerators.Length; ++ i)
            {
                enemyGenerators[i].cycleWaves = true;
            }
        }

        base.Initialize();
	}	

	protected override void UpdateAnimator(bool changedState_ = false)
	{
		if(animator == null || !animator.isActiveAndEnabled)
		{
			return;
		}

		// The attack flag and weapon id are reset on every update and then set only by the states
		// that need them.
		animator.SetBool(HashedParameters.B_ATTACK, false);
		animator.SetInteger(HashedParameters.I_WEAPON, id_WeaponNone);
		switch(troopState)
		{
            case TroopState.Idle:
                animator.SetBool(HashedParameters.B_MOVING, false);
				break;
            case TroopState.Moving:
            case TroopState.Chasing:
				animator.SetBool(HashedParameters.B_MOVING, true);
				break;
            case TroopState.Attacking:
				animator.SetBool(HashedParameters.B_ATTACK, true);
				animator.SetInteger
				(
					HashedParameters.I_WEAPON, 
					id_WeaponCloseCombat
				);
				break;
            case TroopState.Slash:
				animator.SetTrigger(Weapon.hashedTriggerAttack);
				animator.SetInteger(HashedParameters.I_WEAPON, id_WeaponSlash);
				break;
			case TroopState.WaitingEndOfAttack:
				animator.SetBool(HashedParameters.B_ATTACK, true);
				break;
            case TroopState.ChargingAttack:
				break;
            case TroopState.Dying:
				animator.SetBool(HashedParameters.B_ALIVE, false);
				break;
		}

		if(previousState == TroopState.Limbo)
		{
			animator.SetBool(HashedParameters.B_ALIVE, true);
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
			case TroopState.Moving:
			case TroopState.Chasing:
				Moving();
				break;
			case TroopState.Attacking:
				Attacking();
				break;
            case TroopState.Slash:
				Slashing();
				break;
            case TroopState.ChargingAttack:
				CallReinforcements();
				break;
            case TroopState.Dying:
                break;
            default:
                return;
		}
	}

	protected void Idle()
	{
		if(movementTarget != null)
		{
			troopState = TroopState.Moving;
			return;
		}

		movementTarget = null;
		if(changedState)
		{
			targetStateTime = secondsIdle;
			StopMoving(false);
		}

		// After secondsIdle the boss wanders 10 units left or right with equal chance and stops on
		// arrival.
		if(timeInState > targetStateTime)
		{
			if(seek != null)
			{
				if(UnityEngine.Random.value < 0.5f)
				{
					seek.targetPos = transform.position + Vector3.left * 10;
				}
				else
				{
					seek.targetPos = transform.position + Vector3.right * 10;
				}
				seek.target = null;
				seek.callOnArrive = new Action(StopMoving);
			}

			troopState = TroopState.Moving;
		}

		// These checks run after the wander decision, so a due call or slash overrides the switch
		// to Moving on the same frame.
		float currentTime = InGameTime.time;
		if(currentTime - timeLastCall > secondsBetweenCalls)
		{
			troopState = TroopState.ChargingAttack;
		}
		else if(currentTime - timeLastSlash > secondsBetweenSlashes)
		{
			troopState = TroopState.Slash;
		}
	}

	protected void Moving()
	{
		// A stopped agent makes the boss pick a target again and resume moving without leaving the
		// state.
		if(changedState || agent.isStopped)
		{
			targetStateTime = activityTime;
			SelectTarget();
			agent.Play();
		}

		float currentTime = InGameTime.time;
		// Once activityTime passes, the boss calls, slashes or, if neither is due, returns to Idle
		// with no target; before that, only a due call or slash interrupts movement.
		if(timeInState > targetStateTime)
		{
			if(currentTime - timeLastCall > secondsBetweenCalls)
			{
				troopState = TroopState.ChargingAttack;
			}
			else if(currentTime - timeLastSlash > secondsBetweenSlashes)
			{
				troopState = TroopState.Slash;
			}
			else
			{
				troopState = TroopState.Idle;
				movementTarget = null;
			}
		}
		else
		{
			if(currentTime - timeLastCall > secondsBetweenCalls)
			{
				troopState = TroopState.ChargingAttack;
			}
			else if(currentTime - timeLastSlash > secondsBetweenSlashes)
			{
				troopState = TroopState.Slash;
			}
		}
	}

	protected void Attacking()
	{
		// In the shouldCleanUp pass, the boss is put back into Attacking with its timer reset if
		// the next state is not calling, slashing or dying and the hit weapon still has targets.
		// If it was already Attacking, the previous state is kept and changedState is set so the
		// attack restarts. Otherwise the last attack is performed.
		if(shouldCleanUp)
		{
			lastStateCall = null;

			if(troopState != TroopState.ChargingAttack && 
				troopState != TroopState.Slash && 
				troopState != TroopState.Dying &&
				hitWeapon != null &&
				hitWeapon.HasTargetsAvailable())
			{
				int newPreviousState = previousState;
				troopState = TroopState.Attacking;
				timeInState = 0;				
				if(previousState == TroopState.Attacking)
				{
					previousState = newPreviousState;
					changedState = true; 
				}
			}
			else if(currentWeapon != null)
			{
				currentWeapon.PerformLastAttack();
			}
			return;
		}

		if(changedState)
		{
			// Entering the state re-equips the hit weapon and starts a continuous attack; with no
			// weapon the boss chases instead.
			currentWeapon = hitWeapon;
			StopMoving(false);
			if(currentWeapon != null)
			{
				lastStateCall = new System.Action(Attacking);
				currentWeapon.AttackContinuous();
			}
			else
			{
				troopState = TroopState.Chasing;
				return;
			}
		}
	}

	protected void CallReinforcements() 
	{
		if(shouldCleanUp)
		{
			if(animator != null)
			{
				animator.SetBool(HashedParameters.B_CALLING, false);
			}
            screamParam.SetValue(1f);
			return;
		}

		if(changedState)
		{
			lastStateCall = new System.Action(CallReinforcements);
			StopMoving(false);

			// On entry, each non-null generator of the room starts its next wave, once per call.
			for(int i = 0; i < enemyGenerators.Length; ++ i)
			{
				EnemyGenerator enemyGenerator = enemyGenerators[i];
				if(enemyGenerator != null)
				{
					enemyGenerator.StartNextWave();
				}
			}

			if(animator != null)
			{
				animator.SetBool(HashedParameters.B_CALLING, true);
			}
            screamEvent.Start();
            screamParam.SetValue(0f);
		}

		//Regenerate health
		cumulativeHealthRegenerated += InGameTime.deltaTime * army.timeScale * healthRegeneratedPerSecond;
		// Fractional regeneration builds up until a whole point is reached. At 50 per second,
		// timeScale 1 and 0.016 s frames, the first frame stores 0.8; the second reaches 1.6,
		// applies 1 point and keeps 0.6.
		if(cumulativeHealthRegenerated >= 1)
		{
			int roundedIncrement = Mathf.FloorToInt(cumulativeHealthRegenerated);
			damageable.ModifyHealth(roundedIncrement, transform);
			cumulativeHealthRegenerated -= roundedIncrement;
		}

		if(timeInState > secondsRegenerating)
		{
			// The call cooldown counts from the end of regeneration, after secondsRegenerating,
			// not from its start.
			timeLastCall = InGameTime.time;
			troopState = TroopState.Idle;
		}
	}

	protected void Slashing()
	{
		if(shouldCleanUp)
		{
			//If charge time is not reset, the cooldow doesn't apply beyond a certain point.
			if(slashWeapon != null)
			{
				slashWeapon.chargeTime = 0;
			}
			// The slash cooldown likewise counts from when the slash state is left.
			timeLastSlash = InGameTime.time;

			return;
		}

		if(changedState)
		{
			currentWeapon = slashWeapon;
			if(currentWeapon == null)
			{
				troopState = TroopState.Idle;
				return;
			}
			currentWeapon.enabled = true;
			lastStateCall = new System.Action(Slashing);
			StopMoving(false);

			if(army != null)
			{
				// A random living enemy of the opposing army is picked once on entry; if none is
				// found, the target from an earlier slash, if any, stays tracked.
				Army opposingArmy = Army.GetOpposingArmy(army.teamID);
				List<Damageable> damageablesAliveList = opposingArmy.damageablesAliveList;
				if(damageablesAliveList.Count > 0)
				{
					Damageable damageableToTrack = damageablesAliveList[UnityEngine.Random.Range(0, damageablesAliveList.Count)];
					if(damageableToTrack != null)
					{
						enemyTracked = damageableToTrack.transform;
					}
				}
			}			
		}

		if(enemyTracked != null && slashWeapon != null)
		{
			if(timeInState < slashTrackingTime)
			{
				// During slashTrackingTime the weapon's right axis follows the target, aimed half
				// a unit above its position; after that the aim stays fixed.
				slashWeapon.transform.right = 
					((enemyTracked.position + Vector3.up * 0.5f) - 
						slashWeapon.transform.position).normalized;
			}
		}
		else
		{
			troopState = TroopState.Moving;
			return;
		}
		
		if(currentWeapon != null)
		{
			currentWeapon.chargeTime = timeInState;
		}
		else
		{
			troopState = TroopState.Moving;
			return;
		}

		// Charge equals the time spent in the state; once it passes timeToCharge, the slash fires
		// at full charge and the boss waits for the attack to end.
		if(timeInState > currentWeapon.timeToCharge)
		{
			currentWeapon.Attack(currentWeapon.timeToCharge, null);			
			troopState = TroopState.WaitingEndOfAttack;
		}
	}

	public override void OnWeaponEnemiesAvailable(Weapon weapon, Damageable[] targets, int numberOfTargets) 
	{
		if(isFinished || !enabled || !gameObject.activeInHierarchy)
		{
			return;
		}

		// Targets reported while calling or slashing are ignored, so those states are not
		// interrupted.
		if(troopState == TroopState.ChargingAttack ||
		   troopState == TroopState.Slash)
		{
			return;
		}

		// New targets re-equip the hit weapon before SetupAttack. Losing all targets stops the
		// attack only when no weapon is equipped or the weapon is attacking continuously.
		if(numberOfTargets > 0)
		{
			currentWeapon = hitWeapon;
			SetupAttack(targets, numberOfTargets);
		}
		else if(currentWeapon == null || currentWeapon.attackingContinuously)
		{
			StopAttack();
		}
	}

	protected override void DestroyTroop()
	{
		TroopManager.instance.DestroyTroop(this, -1f);
	}

	/// <summary>
	/// Repeats Initialize's generator setup for a room assigned after creation.
	/// </summary>
	public void SetRoom(Room room_)
	{
		room = room_;
		if(room != null)
		{
			enemyGenerators = room.generators;
			for(int i = 0; i < enemyGenerators.Length; ++ i)
			{
				enemyGenerators[i].cycleWaves = true;
			}
		}
	}

	#endregion Overridden
}

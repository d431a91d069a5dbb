/*
 * Runs a wandering troop that alternates between resting in Idle and roaming in Moving, chases
 * attackers it can see, and attacks whatever its weapon detects. UpdateCustom dispatches on
 * troopState. OnStateChanged gives each new state a duration within ±10% of restTime or
 * activityTime, and once timeInState passes that duration the state changes. Troops with
 * notifyAllies join a shared static list in Initialize and leave it on death. When one of them
 * picks a target, it notifies same-army members of that list within distanceToNotifyTarget, one at
 * a time, and each may switch to chasing that target. A target counts as visible only within
 * distanceToLoseTarget and when a linecast hits it first.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using GARNOVO;

public class GenericTroop : Troop
{
	public LayerMask visibilityLayerMask;

	[Tooltip("Should notify or be notified by other troops?")]
	public bool notifyAllies = false;

	public float restTime = 2f;
	public float activityTime = 6f;

	public float distanceToLoseTarget = 2f;
	public float runSpeed = 1.3f;
	/// <summary>
	/// float.MinValue means "not captured yet": Initialize copies the agent's maxSpeed only once,
	/// so runSpeed set during a chase is not taken as the walking speed.
	/// </summary>
	protected float initialSpeed = float.MinValue;

	public bool shouldStopOnAttack = true;


	#region Static changes
	public float distanceToNotifyTarget = 4f;

	protected ContactFilter2D targetVisibleFilter = new ContactFilter2D();
	/// <summary>
	/// Static single-slot buffer shared by all troops; TargetVisible reads only the first hit.
	/// </summary>
	protected static RaycastHit2D[] visibilityHits = new RaycastHit2D[1];

	/// <summary>
	/// Shared by every GenericTroop; only troops with notifyAllies are added, and OnTroopDead
	/// removes them.
	/// </summary>
	protected static List<GenericTroop> genericTroops = new List<GenericTroop>();
	#endregion

	protected override void Start()
	{
		targetVisibleFilter.useLayerMask = true;
		// The target itself must be on one of these layers, since TargetVisible requires the first
		// linecast hit to be the target.
		targetVisibleFilter.SetLayerMask(visibilityLayerMask);

		if (damageable != null)
			damageable.listenersDamage += OnTroopDamaged;

		base.Start();
	}

	public override void Initialize()
	{
		// Repeated calls return here, so base setup does not run twice and the troop is not added
		// to the list twice.
		if (isInitialized)
			return;

		base.Initialize();

		if (notifyAllies && !genericTroops.Contains(this))
				genericTroops.Add(this);

		if (agent != null && initialSpeed == float.MinValue)
			initialSpeed = agent.maxSpeed;
	}

	#region OnDestroy
	protected override void OnDestroy()
	{
		if (damageable != null)
			damageable.listenersDamage -= OnTroopDamaged;

		base.OnDestroy();
	}
	#endregion

	protected override void UpdateAnimator(bool changedState_ = false)
	{
		if (animator == null || !animator.isActiveAndEnabled)
			return;

		switch (troopState)
		{
			case TroopState.Idle:
				animator.SetBool(HashedParameters.B_MOVING, false);
				break;
			case TroopState.Moving:
			case TroopState.Chasing:
				animator.SetBool(HashedParameters.B_MOVING, true);
				break;
			case TroopState.Attacking:
				// Attacking leaves both animator flags as they were.
				break;
			case TroopState.Dying:
				animator.SetBool(HashedParameters.B_ALIVE, false);
				break;
			default:
				break;
		}

		// Coming out of Limbo the alive flag is set back so the animator leaves the death pose.
		if (previousState == TroopState.Limbo)
		{
			animator.SetBool(HashedParameters.B_ALIVE, true);
		}
	}

	public override void UpdateCustom(float deltaTime, float timeScale)
	{
		base.UpdateCustom(deltaTime, timeScale);

		switch (troopState)
		{
			case TroopState.Idle:
				Idle();
				break;
			case TroopState.Moving:
				Moving();
				break;
			case TroopState.Chasing:
				Chasing();
				break;
			case TroopState.Attacking:
				Attacking();
				break;
			default:
				break;
		}
	}

	protected override void OnStateChanged()
	{
		base.OnStateChanged();

		if(troopState == TroopState.Idle)
		{
			// Durations are jittered by ±10%: with restTime 2, Idle lasts 1.8–2.2 s; with
			// activityTime 6, any other state lasts 5.4–6.6 s.
			targetStateTime = Random.Range(restTime * 0.9f, restTime * 1.1f);
		}
		else
		{
			targetStateTime = Random.Range(activityTime * 0.9f, activityTime * 1.1f);
		}
	}

	#region States behaviours
	protected void Idle()
	{
		// If rested enough, start moving
		if (timeInState > targetStateTime)
		{
			troopState = TroopState.Moving;
		}
		else
		if(changedState)
		{
			// On the first Idle frame, a weapon that already sees targets starts an attack.
			// Otherwise a remembered movement target sends the troop back to Moving, and with no
			// target the troop stops.
			if (weapon != null && weapon.HasTargetsAvailable(false))
			{
				SetupAttack(weapon.rangeDetector.targets, weapon.rangeDetector.targetsDetected);
			}
			else
			if (movementTarget != null)
			{
				troopState = TroopState.Moving;
			}
			else
			{
				movementTarget = null;
				StopMoving();
			}
		}
	}

	protected void Moving()
	{
		if(changedState)
		{
			// Entering Moving restores the walking speed, which replaces the runSpeed left over
			// from a chase.
			agent.maxSpeed = initialSpeed;
			agent.Play();
		}
		else 
		if (timeInState > targetStateTime)
		{
			troopState = TroopState.Idle;
			movementTarget = null;
		}
		else
		{
			// Without a target, the troop attacks what its weapon sees or heads for a random
			// enemy. With a target, it only reselects once the damageable target is gone or dead.
			if (movementTarget == null)
			{
				if (weapon.HasTargetsAvailable(false))
					SetupAttack(weapon.rangeDetector.targets, weapon.rangeDetector.targetsDetected);
				else
					GoToRandomTargetEnemy();
			}
			else
			{
				// Is still alive
				if (damageableTarget == null || damageableTarget.isDead)
					SelectTarget();
			}
		}
	}

	protected void Chasing()
	{
		if(timeInState > targetStateTime)
		{
			troopState = TroopState.Idle;
			movementTarget = null;
		}
		else
		{
			if (movementTarget != null)
			{
				// A target that is too far away or blocked from view is dropped, and the troop
				// rests.
				if (!TargetVisible(movementTarget))
				{
					movementTarget = null;
					troopState = TroopState.Idle;
				}
			}
			else
			{
				// Attack again - probably detected and already lost it

				System.Single timeInState = this.timeInState;
				troopState = TroopState.Moving;
				this.timeInState = timeInState;

				agent.maxSpeed = initialSpeed;

				return;
			}

			// Run speed is applied on entry and again whenever the agent has stopped, so a halted
			// chase resumes at runSpeed.
			if (changedState || agent.isStopped)
			{
				agent.maxSpeed = runSpeed;
				agent.Play(); 
			}
		}
	}

	/// <summary>
	/// Attacking the current target, by weapon or jump&attack
	/// </summary>
	protected virtual void Attacking()
	{
		if (shouldCleanUp)
		{
			if (weapon != null)
				weapon.PerformLastAttack();
		}
		else 
		if (timeInState > targetStateTime)
		{
			int previousState_ = previousState;
			if (CheckAndAttackEnemiesClose(weapon))
			{
				// A chained attack starts a new attack period; if previousState was overwritten
				// with Attacking, the value saved before the call is put back.
				this.timeInState = 0;
				if (previousState == TroopState.Attacking)
					previousState = previousState_;
			}
			else
			{
				troopState = TroopState.Idle;
			}
		}
		else 
		if(changedState && weapon != null)
		{
			lastStateCall = Attacking;
			// The first Attacking frame turns the troop toward the target and fires the weapon
			// once.
			FaceTarget(damageableTarget);
			weapon.Attack();
		}
	}

	#endregion

	#region Utils
	protected void NearbyDetectedTarget(Transform otherTarget)
	{
		if (otherTarget == null)
			return;

		// Small chance to change to a different target
		if(Random.value < targetChangeProbability)
		{
			movementTarget = otherTarget;
			troopState = TroopState.Chasing;
		}
	}

	protected IEnumerator NotifyNearbyTarget()
	{
		// No target, no notification
		if(movementTarget == null)
			yield break;

		// Target may die or change, don't notify then
		Transform currentTarget = movementTarget;

		// Squared distances avoid a square root: with distanceToNotifyTarget 4, the limit is 16.
		float sqrDistanceToNotifyTarget = distanceToNotifyTarget * distanceToNotifyTarget;
		for (int i = 0; i < genericTroops.Count; i++)
		{
			// Checked on every pass because the coroutine waits between notifications; if this
			// troop changes target meanwhile, the remaining allies are not told.
			if (currentTarget != movementTarget)
				yield break;

			// The shared list can shrink during a wait, so the index is checked again before it is
			// read.
			if (i >= genericTroops.Count)
				yield break;

			GenericTroop troop = genericTroops[i];
			// Only troops in the same army and within range are notified; this troop also passes
			// these checks when it is in the list.
			if (troop == null || troop.army != this.army)
				continue;

			if(Vector3.SqrMagnitude(transform.position - troop.transform.position) > sqrDistanceToNotifyTarget)
				continue;

			// Each notification waits 0.1 s first, so allies react one after another rather than
			// all in the same frame.
			yield return Yielders.Seconds(0.1f);
			troop.NearbyDetectedTarget(currentTarget);
		}
	}

	protected bool TargetVisible(Transform target_)
	{
		if (target_ == null)
			return false;

		Vector3 origin = this.transform.position;
		Vector3 dest = target_.position;

		// Beyond distanceToLoseTarget, the target is lost without any raycast: with a limit of 2,
		// a target 2.5 units away is not visible.
		if ((origin - dest).sqrMagnitude > distanceToLoseTarget * distanceToLoseTarget)
			return false;

		bool linecastQueryValue = Physics2D.queriesStartInColliders;
		// Turned off so the linecast ignores this troop's own collider; the global setting is
		// restored right after for the rest of the physics code.
		Physics2D.queriesStartInColliders = false;
		int hits = Physics2D.Linecast(origin, dest, targetVisibleFilter, visibilityHits);
		Physics2D.queriesStartInColliders = linecastQueryValue;

		// Any other collider on the mask that lies between the two points blocks the view.
		return hits > 0 && visibilityHits[0].transform == target_;
	}

	#region On
	protected override void OnTroopDead(Damageable damageable_)
	{
		if (notifyAllies && genericTroops.Contains(this))
			genericTroops.Remove(this);

		base.OnTroopDead(damageable_);
	}

	protected void OnTroopDamaged(Damageable damaged, int amount, Vector3 impactPoint, Vector3 damageDirection)
	{
		if (damaged.isDead)
			return;

		// Don't change target just because friends are being attacked
		if (Random.value > targetChangeProbability)
			return;

		Transform target = damaged.lastAttacker;
		// Nothing changes when the attacker is unknown or is already the target.
		if (target == null || target == movementTarget)
			return;

		// If target visible, change to him
		// Else, keep with possible current target (don't change)
		if (TargetVisible(target))
		{
			movementTarget = target;
			troopState = TroopState.Chasing;

			if (notifyAllies)
				StartCoroutine(NotifyNearbyTarget());
		}
	}

	protected override void SetupAttack(Damageable[] targets, int targetsDetected)
	{
		// With nothing detected, the troop neither stops nor attacks.
		if (targetsDetected == 0)
			return;

		if (shouldStopOnAttack)
			StopMoving(false);

		base.SetupAttack(targets, targetsDetected);
	}

	public override void OnTargetDetected(TargetsRangeDetector detector)
	{
		if (troopState == TroopState.Dying)
			return;

		base.OnTargetDetected(detector);

		// Avoid going to the target even when no longer there
		if (detector.targetsDetected > 0)
		{
			// TargetVisible also returns false for a null target, so the target is cleared
			// whenever the base handler left none.
			if (!TargetVisible(movementTarget))
			{
				movementTarget = null;
				return;
			}

			// Notify nearby of the target, so they can be aware and chase the player too
			if (notifyAllies)
				StartCoroutine(NotifyNearbyTarget());
		}
	}

	public override void OnWeaponReady(Weapon weapon_)
	{
		CheckAndAttackEnemiesClose(weapon);
	}

	public override void OnWeaponAnimationEnded(Weapon weapon)
	{
		CheckAndAttackEnemiesClose(weapon);
	}
	#endregion

	protected bool CheckAndAttackEnemiesClose(Weapon weapon)
	{
		// If detected enemies, attack, doesn't take into account the state before 
		if (troopState == TroopState.Attacking && weapon.HasTargetsAvailable(true))
		{
			timeInState = 0f;
			changedState = true;
			Attacking();

			return true;
		}
		else return false;
	}

	#endregion
}

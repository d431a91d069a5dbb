/*
 * Base behaviour for every combat unit: an integer state machine fed by callbacks from its weapon,
 * range detector, ledge climber and damageable. An owner calls UpdateCustom and then
 * LateUpdateCustom each frame. The troopState setter records the previous state, runs any
 * registered cleanup callback and raises changedState. changedState lets the state handlers run
 * first-frame setup, and it is cleared two LateUpdateCustom calls later. Awake wires the
 * listeners. Initialize prepares the troop and runs once until Unitialize. OnTroopDead marks it
 * finished, notifies the static and per-troop listeners and hands it to TroopManager.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using GARNOVO;

/// <summary>
/// Compares TroopType values directly and hashes them by their integer value.
/// </summary>
public struct TroopTypeComparer : IEqualityComparer<TroopType>
{
	public static readonly TroopTypeComparer Default;

	public bool Equals(TroopType a, TroopType b)
	{
		return a == b;
	}

	public int GetHashCode(TroopType a)
	{
		return (int)a;
	}
}

public class Troop : MonoBehaviour, LedgeClimberDelegate, WeaponDelegate
{
	public delegate void TroopEvent(Troop troop);

	[SerializeField]
	public TroopFaction faction;
	[HideInInspector]
	public Army army;

	public int level = 2;

	[SerializeField]
	public TroopType type = TroopType.Player_3;
	[SerializeField]
	[BitMask(typeof(TroopAttributes))]
	public TroopAttributes attributes = TroopAttributes.Ground;
	[Range(0.0f, 1.0f)]
	public float targetChangeProbability = 0.5f;

	public Weapon weapon;
	public TargetSelector targetSelector;
	[SerializeField]
	protected SteeringSeek seek;
	[SerializeField]
	protected SteeringAgent agent;
	[SerializeField]
	protected LedgeClimber ledgeClimber;
	public TargetsRangeDetector rangeDetector;
	public Animator animator;

	[SerializeField]
	protected Damageable mDamageable;
	public Damageable damageableTarget { get; protected set; }

	/// <summary>
	/// Static events fire for every troop; the per-instance troopDefeatedListeners is invoked once
	/// and then cleared.
	/// </summary>
	public static TroopEvent defeatedListeners;
	public static TroopEvent creationListeners;
	public TroopEvent troopDefeatedListeners;

	protected static LayerMask mMovementLayerMask = 0;

	protected LayerMask defaultLayerMask;

	protected bool animatorChanged = false;
	/// <summary>
	/// Kept as an int, so subclasses and SetupAttack can store and compare raw state values.
	/// </summary>
	protected int previousState = (int)TroopState.Limbo;
	protected float targetStateTime = (float)TroopState.Limbo;

	protected int mTroopState;
	public int troopState {
		get { return mTroopState; }
		set {
			if(mTroopState == value) {
				return;
			}

			previousState = mTroopState;
			mTroopState = value;

			// A state can register itself in lastStateCall. When the state is left, that callback
			// runs once with shouldCleanUp true and timeInState -1, and this happens before the
			// new state's timer starts.
			if(lastStateCall != null) {
				shouldCleanUp = true;
				timeInState = -1;
				lastStateCall();
				lastStateCall = null;
				shouldCleanUp = false;
			}

			timeInState = 0;
			changedState = true;
		}
	}

	protected bool shouldCleanUp = false;
	protected bool changedState = false;
	protected System.Action lastStateCall = null;
	protected float timeInState = 0;

	protected Vector3 initialPosition;
	protected Vector3 targetStartPosition;
	protected float sqrDistanceToStart = 0;
	public bool isFinished {
		// Without a damageable this is always false.
		get { return damageable != null && damageable.isDead; }
		set {
			if(damageable != null) {
				// false re-initializes the damageable; true forces death only if it is not already
				// dead. Either way the weapon's attack is stopped.
				if(!value) {
					damageable.Initialize(false);
				} else if(!damageable.isDead) {
					damageable.ForceDeath(null, true);
				}
			}
			if(weapon != null) {
				weapon.StopAttack();
			}
		}
	}

	public virtual Transform movementTarget {
		get {
			if(seek == null) {
				return null;
			}
			return seek.target;
		}
		set {
			if(seek != null) {
				seek.target = value;
			}
		}
	}

	public Damageable damageable {
		get { return mDamageable; }
		protected set { mDamageable = value; }
	}

	public static LayerMask movementLayer {
		get {
			// The layer is looked up lazily and cached, but a cached value of 0 is looked up again
			// on each access.
			if(mMovementLayerMask == 0) {
				mMovementLayerMask = LayerMask.NameToLayer("Movement");
			}
			return mMovementLayerMask;
		}
	}

	protected bool isInitialized = false;

	private void Awake()
	{
		if(weapon != null) {
			weapon.weaponDelegate = this;
			weapon.attackerAnimator = animator;
		}

		if(rangeDetector != null) {
			// OnTargetDetected is subscribed only when the weapon does not share this detector. If
			// it is shared, the detector's results reach the troop only through the weapon
			// callbacks.
			if(weapon == null || weapon.rangeDetector != rangeDetector) {
				rangeDetector.listeners += OnTargetDetected;
			}
		}

		if(ledgeClimber != null) {
			ledgeClimber.climberDelegate = this;
		}

		if(damageable != null) {
			damageable.listeners += OnTroopDead;
			damageable.Initialize(false);
		}

		// The original layer is stored so Initialize can restore it after OnTroopDead switches to
		// movementLayer.
		defaultLayerMask = gameObject.layer;
	}

	protected virtual void Start()
	{
		// Traps initialize themselves; any other troop waits for an external Initialize call.
		if(TroopAttributesUtils.Contains(attributes, TroopAttributes.Trap)) {
			Initialize();
		}
	}

	protected virtual void OnDestroy()
	{
		if(damageable != null) {
			damageable.listeners -= OnTroopDead;	
		}
		if(rangeDetector != null) {
			rangeDetector.listeners -= OnTargetDetected;
		}
	}

	public virtual void Initialize()
	{
		if(isInitialized) {
			return;
		}
		isInitialized = true;
		
		// The army has to be set before SelectTarget below, which reads army.teamID.
		if(army == null) {
			army = Army.GetArmy(TeamID.BadBoys);
		}

		gameObject.layer = defaultLayerMask;
		if(!TroopAttributesUtils.Contains(attributes, TroopAttributes.Trap)) {
			transform.localRotation = Quaternion.identity;
		}

		if(weapon != null) {
			weapon.attacker = transform;
			WeaponClipLoader weaponClipLoader = weapon.clipLoader;
			if(weaponClipLoader != null) {
				weaponClipLoader.InitializeLoad();
			}
		}

		if(animator != null) {
			animator.SetBool(HashedParameters.B_ALIVE, true);
		}

		if(damageable != null) {	
			damageable.Initialize(false);
		}

		SelectTarget();
		isFinished = false;
		enabled = true;
		// Idle is entered first, and ContinueMoving then moves the troop to Moving, but only when
		// an animator exists.
		troopState = TroopState.Idle;

		if(creationListeners != null) {
			creationListeners(this);
		}

		ContinueMoving(true);
		// Forced true even if no state change happened, so handlers and LateUpdateCustom treat
		// this frame as fresh.
		changedState = true;
	}

	protected void ExecuteBehaviour()
	{
		enabled = true;
		troopState = TroopState.Idle;
	}

	protected virtual void OnStateChanged()
	{
		UpdateAnimator(true);
	}

	public virtual void UpdateCustom(float deltaTime, float timeScale)
	{
		switch(troopState) {
		case TroopState.GoingToStartPosition:
			GoingToStartPosition();
			break;
		default:
			break;
		}

		// timeInState counts in the same units as deltaTime; GoingToStartPosition compares it with
		// targetStateTime.
		timeInState += deltaTime;

		if(agent != null) {
			agent.timeScale = timeScale;
		}
		if(animator != null) {
			animator.speed = timeScale;
		}
	}

	public void LateUpdateCustom()
	{
		// This is a two-step handshake. The first call after a change only syncs previousState,
		// and the next one clears changedState and runs OnStateChanged. Handlers therefore see
		// changedState true for two UpdateCustom calls.
		if(previousState != troopState) {
			previousState = troopState;
		} else if(changedState) {
			changedState = false;
			OnStateChanged();
		}
		shouldCleanUp = false;

	}

	protected virtual void UpdateAnimator(bool changedState_ = false)
	{
	}

	public virtual void SelectTarget()
	{
		if(targetSelector != null) {
			damageableTarget = targetSelector.SelectTarget(army.teamID);
			if(damageableTarget == null) {
				movementTarget = null;
			} else {
				movementTarget = damageableTarget.transform;
			}
		}
	}

	protected virtual void TargetReached()
	{
		// Targets the weapon already has come first. Otherwise the troop's own detector is
		// refreshed, and only when neither exists does the troop stop.
		if(weapon != null && weapon.HasTargetsAvailable(false)) {
			SetupAttack(weapon.rangeDetector.targets, weapon.rangeDetector.targetsDetected);
		} else if(rangeDetector != null) {
			rangeDetector.GetCurrentTargets();
			if(rangeDetector.targetsDetected == 0) {
				return;
			}
			OnTargetDetected(rangeDetector);
		} else {
			StopMoving();
		}
	}

	protected void StopMoving()
	{
		StopMoving(true);
	}

	public virtual void StopMoving(bool changeState)
	{
		if(agent != null) {
			agent.Stop();
		}
		if(animator != null) {
			animator.SetFloat(HashedParameters.BLEND_IDLE, Random.value);
			animator.SetBool(HashedParameters.B_MOVING, false);

			// troopState changes only when an animator is present; the same holds in
			// ContinueMoving.
			if(changeState) {
				troopState = TroopState.Idle;
			}
		}
	}

	public virtual void ContinueMoving(bool changeState = true)
	{
		if(isFinished) {
			return;
		}
		if(agent != null) {
			agent.Play();
		}
		if(animator != null) {
			animator.SetBool(HashedParameters.B_MOVING, true);

			if(changeState) {
				troopState = TroopState.Moving;
			}
		}
	}

	internal virtual void ToLimbo()
	{
		troopState = TroopState.Limbo;

		if(damageable == null) {
			return;
		}

		// Any replacement body spawned for death takes the troop's current position and rotation.
		GameObject deathBody = GameObjectUtils.Instantiate(damageable.entityToReplaceOnDeath);
		if(deathBody != null) {
			deathBody.transform.position = transform.position;
			deathBody.transform.rotation = transform.rotation;
		}
	}

	public virtual void MoveToStartingPosition(Vector3 position)
	{
		targetStartPosition = position;
		troopState = TroopState.GoingToStartPosition;

		if(agent != null) {
			// This estimates the travel time used as a timeout, for example 5 units at maxSpeed 2
			// gives 2.5.
			targetStateTime = (targetStartPosition - transform.position).magnitude / agent.maxSpeed;
		}

		DisableAllButMovement();

		if(seek == null) {
			return;
		}

		Vector3 seekPosition = position;

		position.z = transform.position.z;
		seek.targetPos = seekPosition;

		ContinueMoving();
		// ContinueMoving switched to Moving, so the state is set back. The agent is then stopped
		// because GoingToStartPosition moves the transform itself.
		troopState = TroopState.GoingToStartPosition;

		if(agent != null) {
			agent.Stop();
		}
	}

	public void Unitialize()
	{
		isInitialized = false;
	}

	protected virtual void GoingToStartPosition()
	{
		// This is the cleanup pass the troopState setter runs when the state is left. It flattens
		// z to 0 and re-enables the weapon and damageable that DisableAllButMovement turned off.
		if(shouldCleanUp) {
			Vector3 myPosition = transform.position;
			myPosition.z = 0;
			transform.position = myPosition;
			EnableAll();
			return;
		}

		if(changedState) {
			// First frame of the state: register as the cleanup callback and record the
			// straight-line squared distance, with z matched to the start point.
			lastStateCall = GoingToStartPosition;
			initialPosition = transform.position;
			targetStartPosition.z = initialPosition.z;
			sqrDistanceToStart = Vector3.SqrMagnitude(initialPosition - targetStartPosition);
		} else {
			// Leaves for Idle without snapping when there is no agent, or when the troop has
			// drifted more than 0.1 (squared) beyond the recorded distance.
			if(agent == null || Vector3.SqrMagnitude(transform.position - initialPosition) > (sqrDistanceToStart + 0.1f)) {
				troopState = TroopState.Idle;
				return;
			}

			// Arrival can come three ways: the time estimate runs out, x gets within 0.02, or the
			// troop overshoots the start distance and that point becomes the target.
			bool arrived = timeInState > targetStateTime;
			if(!arrived) {
				Vector3 currentPosition = transform.position;
				Vector3 targetStartLocalPosition = targetStartPosition;
				targetStartLocalPosition.z = currentPosition.z;
				// The step per call is maxSpeed × 0.7 × frame delta × army time scale, for example
				// 2 × 0.7 × 0.02 × 1 = 0.028 units.
				transform.position = Vector3.MoveTowards(currentPosition, targetStartLocalPosition, agent.maxSpeed * 0.7f * InGameTime.deltaTime * army.timeScale);
				arrived = Mathf.Abs(transform.position.x - targetStartLocalPosition.x) < 0.02f;

				if(!arrived && Vector3.SqrMagnitude(transform.position - initialPosition) > sqrDistanceToStart) {
					arrived = true;
					targetStartPosition = transform.position;
					targetStartPosition.z = 0;
				}

				if(agent != null) {
					agent.FaceDirection((targetStartLocalPosition - currentPosition).normalized);
				}
			}
							
			if(arrived) {
				transform.position = targetStartPosition;
				troopState = TroopState.Idle;
				return;
			}
		}
	}

	public virtual void MoveTo(Vector3 position, System.Action callOnArrive)
	{
		if(seek != null) {
			seek.targetPos = position;
			seek.callOnArrive = callOnArrive;
		}
		ContinueMoving(true);
	}

	/// <summary>
	/// Used together with EnableAll to keep the troop from fighting or taking damage while it is
	/// repositioned.
	/// </summary>
	public void DisableAllButMovement()
	{
		if(weapon != null) {
			weapon.enabled = false;
		}
		if(damageable != null) {
			damageable.enabled = false;
		}
	}

	public void EnableAll()
	{
		if(weapon != null) {
			weapon.enabled = true;
		}
		if(damageable != null) {
			damageable.enabled = true;
		}
		enabled = true;
		troopState = TroopState.Idle;
	}

	protected void GoToRandomTargetEnemy()
	{
		if(isFinished) {
			return;
		}
			
		if(seek == null) {
			return;
		}

		Damageable randomTarget = GetRandomTargetEnemy();
		if(randomTarget != null) {
			seek.target = randomTarget.transform;
			// Reaching the enemy hands over to TargetReached, which starts the attack or stops the
			// troop.
			seek.callOnArrive = TargetReached;
		}
		ContinueMoving(true);
	}

	protected virtual void GoToRandomTargetPosition()
	{
		if(isFinished) {
			return;
		}

		if(seek == null) {
			return;
		}       

		seek.targetPos = GetRandomTargetPosition();
		seek.target = null;
		seek.callOnArrive = StopMoving;

		ContinueMoving();
	}

	protected virtual Damageable GetRandomTargetEnemy()
	{
		Damageable target = null;
		if(targetSelector != null) {
			target = targetSelector.SelectTarget(army.teamID);
			if(target != null) {
				return target;
			}
		}
	
		Army opposingArmy = Army.GetOpposingArmy(army.teamID);
		if(opposingArmy != null) {
			List<Damageable> enemyAliveTroops = opposingArmy.damageablesAliveList;
			int numberOfEnemies = enemyAliveTroops.Count;

			if(numberOfEnemies > 0) {
				// Random.Range with ints excludes the upper bound, so any alive enemy can be
				// picked. The method returns null when the opposing army is missing or empty.
				return enemyAliveTroops[Random.Range(0, numberOfEnemies)];
			}
		}

		return target;
	}

	protected Vector3 GetRandomTargetPosition()
	{
		// Picks a point inside the middle 80% of the main camera's viewport, at the troop's own
		// depth.
		Vector3 normalizedTargetPosition = new Vector3(Random.Range(0.1f, 0.9f), Random.Range(0.1f, 0.9f), 0);
		Vector3 targetPosition = Camera.main.NormalizedViewportToWorldPoint(normalizedTargetPosition);
		targetPosition.z = transform.position.z;
		
		return targetPosition;
	}

	protected virtual void OnTroopDead(Damageable damageable_)
	{
		isFinished = true;
		// StopMoving(false) leaves the state alone so it can be set to Dying here.
		StopMoving(false);
		gameObject.layer = movementLayer;
		troopState = TroopState.Dying;
		movementTarget = null;

		if(animator != null) {
			animator.SetBool(HashedParameters.B_ALIVE, false);
		}

		if(defeatedListeners != null) {
			defeatedListeners(this);
		}

		if(troopDefeatedListeners != null) {
			troopDefeatedListeners(this);
			// Cleared after invoking, so subscribers to a single troop hear its defeat once.
			troopDefeatedListeners = null;
		}

		// Lets a later Initialize run again on this same object.
		Unitialize();
		DestroyTroop();
	}

	protected virtual void DestroyTroop()
	{
		TroopManager.instance.DestroyTroop(this, true);
	}

	protected virtual void StopAttack()
	{
		// A troop walking to its start point ignores requests to stop attacking.
		if(troopState == TroopState.GoingToStartPosition) {
			return;
		}

		// A weapon waiting on its animation keeps the troop in WaitingEndOfAttack until that
		// animation ends.
		if(troopState == TroopState.Attacking || troopState == TroopState.WaitingEndOfAttack) {
			if(weapon != null && weapon.waitingState == Weapon.WaitState.WaitForAnimation) {
				troopState = TroopState.WaitingEndOfAttack;
			} else {
				troopState = TroopState.Idle;
			}
		} else {
			troopState = TroopState.Idle;
		}

		if(weapon != null) {
			if(troopState == TroopState.WaitingEndOfAttack || troopState == TroopState.Attacking) {
				weapon.PerformLastAttack();
			}
		}
	}

	public virtual void EnableAttackWithAnimation()
	{
		if(weapon != null) {
			weapon.EnableAttackWithAnimation();
		}
	}

	public void OnAttackAnimationEnded()
	{
		if(weapon != null) {
			weapon.AnimationEnded();
		}
		if(troopState == TroopState.WaitingEndOfAttack) {
			troopState = TroopState.Idle;
		} else if(troopState == TroopState.Attacking) {
			// The state stays Attacking, but previousState is spoofed and changedState raised.
			// LateUpdateCustom then syncs on its next call and runs OnStateChanged on the one
			// after, refreshing the animator as if the state were new.
			previousState = (int)TroopState.WaitingEndOfAttack;
			changedState = true;
		}
	}

	public virtual void CustomAnimationEvent()
	{
		animatorChanged = true;
	}

	protected virtual void SetupAttack(Damageable[] targets, int targetsDetected)
	{
		if(targetsDetected == 0) {
			return;
		}

		if(troopState == TroopState.Attacking) {
			return;
		}

		SelectAndLookAtTarget(targets, targetsDetected);

		if(weapon != null) {
			// Example: weapon not ready, coming from Moving into Chasing. The state is set back to
			// Moving, and the setter records Chasing as previousState.
			if(!weapon.ready && previousState != (int)TroopState.WaitingEndOfAttack) {
				troopState = previousState;
			} else if(previousState == (int)TroopState.Attacking) {
				previousState = (int)TroopState.Idle;
			} else {
				troopState = TroopState.Attacking;
			}
		} else {
			troopState = TroopState.Attacking;
		}
	}

	protected virtual void SelectAndLookAtTarget(Damageable[] targets, int targetsDetected)
	{
		if(targetsDetected > 0 && targets.Length > 0) {
			damageableTarget = targets[0];
			if(damageableTarget != null) {
				FaceTarget(damageableTarget);
			}
		}
	}

	public virtual void FaceTarget(Damageable target)
	{
		if(agent != null && target != null) {
			agent.FaceDirection(target.transform.position - transform.position);
		}
	}

	public virtual void OnTargetDetected(TargetsRangeDetector detector)
	{
		if(isFinished || troopState == TroopState.GoingToStartPosition) {
			return;
		}

		if(detector.targetsDetected == 0) {
			StopAttack();
			return;
		}

		switch(troopState) {
		case TroopState.Attacking:
		case TroopState.WaitingEndOfAttack:
		case TroopState.Limbo:
			// Do nothing
			break;
		default:
			// A troop with a movement target switches with probability targetChangeProbability, so
			// 0.5 means about half of the detections.
			if(movementTarget == null || Random.value < targetChangeProbability) {
				Transform suggestedTarget = detector.targets[0].transform;
				if(targetSelector != null) {
					movementTarget = targetSelector.SelectChangeToNewTarget(suggestedTarget, movementTarget);
				} else {
					movementTarget = suggestedTarget;
				}
				troopState = TroopState.Chasing;
			}
			break;
		}
	}

	public virtual bool CanJump()
	{
		return troopState == TroopState.Moving || troopState == TroopState.Chasing;
	}

	/// <summary>
	/// validDecision tells the caller whether the returned answer is meaningful. agent and
	/// ledgeClimber are dereferenced without null checks.
	/// </summary>
	public virtual bool ShouldJump(Vector3 ledgePosition, out bool validDecision)
	{
		validDecision = false;
		if(agent.isStopped) {
			validDecision = true;
			return false;
		}

		Transform targetTransform = movementTarget;
		if(targetTransform == null && weapon != null && weapon.currentTarget != null) {
			targetTransform = weapon.currentTarget.transform;
		}

		// A decision is made only within a squared distance of 10 (about 3.16 units). The answer
		// is yes when the target is no lower than the ledge and higher than this troop by more
		// than minHeight.
		if(targetTransform != null && (targetTransform.position - transform.position).sqrMagnitude < 10) {
			validDecision = true;
			float nextY = targetTransform.position.y;
			if(nextY < ledgePosition.y) {
				return false;
			}
			return targetTransform.position.y > transform.position.y + ledgeClimber.minHeight;
		}

		return false;
	}

	public virtual void OnWeaponReady(Weapon weapon_)
	{
	}

	public virtual void OnWeaponAttacked(Weapon weapon_)
	{
	}

	public virtual void OnWeaponTargetDead(Weapon weapon_)
	{
		SelectTarget();
		troopState = TroopState.Moving;
	}

	public virtual void OnWeaponEnemiesAvailable(Weapon weapon, Damageable[] targets, int numberOfTargets)
	{
		if(troopState == TroopState.GoingToStartPosition) {
			return;
		}

		if(isFinished || !enabled || !gameObject.activeInHierarchy) {
			return;
		}

		if(numberOfTargets == 0) {
			// The parameter `weapon` shadows the field here, so this null check and the
			// attackingContinuously flag refer to the weapon that raised the callback.
			if(weapon == null || weapon.attackingContinuously) {
				StopAttack();
			}
		} else {
			SetupAttack(targets, numberOfTargets);
		}
	}

	public virtual void OnWeaponAnimationEnded(Weapon weapon)
	{
	}
}

/*
 * Pulls a transform, by default the hook's attacker, toward the point where a hook weapon stopped,
 * at a fixed speed. OnObstacleHit listens to the hook and accepts the event depending on
 * tractionMode: obstacle hits, end-of-range stops with no obstacle, or both. When accepted, it
 * enables the component and sets the target point. LateUpdate then moves the transform until it
 * arrives, optionally keeping the hook stuck on the way and ending the hook's attack on arrival.
 * The component disables itself whenever the hook is no longer stuck.
 */
using UnityEngine;

public class HookTransformTractor : MonoBehaviour {

	public enum TractionMode {
		OnObstacle,
		OnEndOfRange,
		All,
	}
	[SerializeField]
	protected HookWeapon hook;
	[SerializeField]
	protected TractionMode tractionMode;
	[SerializeField]
	[Tooltip("If set to null, the hook's attacker will be used instead")]
	protected Transform transformToMove;
	
	protected Vector3 targetPosition;
	protected Vector3 lastPosition;
	[SerializeField]
	protected float speed = 5f;
	[SerializeField]
	protected bool holdStuckWhileMoving = true;
	[SerializeField]
	protected bool releaseStuckAtEnd = true;
	protected bool previousHookValue;

	protected bool mIsOperational = true;
	public bool isOperational {
		get {
			return mIsOperational;
		}
		set {
			mIsOperational = value;
		}
	}

	void Start () {
		if (hook != null) {
			if (transformToMove == null)
				transformToMove = hook.attacker;
			hook.obstacleHitListeners += OnObstacleHit;
			previousHookValue = hook.shouldHoldStuck;
		}
	}

	void OnEnable() {
		if (hook != null) {
			targetPosition = hook.hookTransform.position;
		}
	}

	void OnDisable () {
		if (hook != null)
			hook.shouldHoldStuck = previousHookValue;
	}

	void OnDestroy() {
		if (hook != null)
			hook.obstacleHitListeners -= OnObstacleHit;
	}

	void LateUpdate () {
		// The component turns itself off here when it is not operational, has no hook or
		// transform, or the hook has let go.
		if (isOperational == false || hook == null || !hook.isStuck || transformToMove == null) {
            this.enabled = false;
			return;
		}

		// Position is advanced from lastPosition rather than read back from the transform; at
		// speed 5 and deltaTime 0.02, it moves 0.1 units per frame.
		lastPosition = Vector3.MoveTowards(lastPosition, targetPosition, speed*InGameTime.deltaTime);
		transformToMove.position = lastPosition;
		// A squared distance under 0.001 means within about 0.03 units of the target.
		if(Vector3.SqrMagnitude(lastPosition - targetPosition) < .001f) {
			if (releaseStuckAtEnd) {
				hook.StopAttack ();
			}
			this.enabled = false;
		}
	}

	public void OnObstacleHit(HookWeapon hook, Transform obstacle, Vector3 point, Vector3 normal) {
		if (isOperational == false)
			return;
		switch(tractionMode) {
		case TractionMode.OnObstacle:
			if (obstacle == null) {
				return;
			}
			break;
		case TractionMode.OnEndOfRange:
			if (obstacle != null) {
				return;
			}
			break;
		default:
			// All : nothing to do
			break;
		}

		this.enabled = true;
		this.targetPosition = point;
		this.lastPosition = this.transformToMove.position;
		// Saved so OnDisable can restore the hook's previous hold setting.
		this.previousHookValue = hook.shouldHoldStuck;
		if (holdStuckWhileMoving) {
			// This can only turn holding on; when holdStuckWhileMoving is false, the hook's
			// setting is left as it was.
			hook.shouldHoldStuck = holdStuckWhileMoving;
		}
	}
}

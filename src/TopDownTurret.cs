/*
 * Drives a stationary top-down turret built on the Troop state machine: it never moves, and it
 * turns the angle of a rotating child into an 8-way orientation index for its Animator. In
 * Attacking, SetupAttack starts a continuous weapon attack and aims the LookAtPosition at the
 * first target. UpdateAnimator then reads that child's z rotation each frame. In Idle, the stored
 * angle instead creeps forward at idleRotationSpeed, so the idle animation slowly sweeps through
 * the orientations.
 */
using UnityEngine;
using GARNOVO;

public class TopDownTurret : Troop
{
	public LookAtPosition lookAtPosition;
	[SerializeField]
	protected float lookAtRightZRotation;
	
	[Tooltip("Shoot as soon as it can, without waiting for players in the arc?")]
	[SerializeField]
	protected bool autoShoot = false;

	[SerializeField]
	protected float idleRotationSpeed = 0.15f;

	public static int hashed_I_Orientation = Animator.StringToHash("I_Orientation");

	/// <summary>
	/// Angle in degrees kept between frames: written while attacking, advanced while idle.
	/// </summary>
	protected float lastAngle = 0;
	/// <summary>
	/// Frame delta saved by UpdateCustom so Idle, which takes no parameters, can scale its
	/// rotation.
	/// </summary>
	protected float lastDeltaTime = 0;

	public TopDownTurret()
	{
	}

	public override void Initialize()
	{
		if(isInitialized) {
			return;
		}

		base.Initialize();
		// Resets rotation even for Trap troops, which the base Initialize leaves untouched.
		transform.localRotation = Quaternion.identity;
		if(weapon != null) {
			weapon.weaponDelegate = this;
			weapon.attackerAnimator = animator;
		}

		// Pushes the stored angle to the Animator so it starts with a valid orientation.
		UpdateAnimator(true);
	}
	
	/// <summary>
	/// Empty so the turret never enters Moving; base Initialize calls ContinueMoving(true) and
	/// therefore leaves it in Idle.
	/// </summary>
	public override void ContinueMoving(bool changeState = false)
	{
	}

	public override void StopMoving(bool changeState = true)
	{
	}

	protected override void UpdateAnimator(bool changedState_ = false)
	{
		if(animator == null || !animator.isActiveAndEnabled) {
			return;
		}

		float angle = lastAngle;
		if(troopState == TroopState.Attacking) {
			if(lookAtPosition == null || lookAtPosition.transformToRotate == null) {
				return;
			}
			// Example: lookAtRightZRotation 0 and a z rotation of 270 give Repeat(-270, 360) = 90.
			angle = Mathf.Repeat(lookAtRightZRotation - lookAtPosition.transformToRotate.eulerAngles.z, 360.0f);
			lastAngle = angle;
		}

		// The angle maps linearly onto 0..8. Continuing the example, 90 / 360 = 0.25 gives Lerp 2,
		// so the index is 2. Angles from 337.5 up reach 8.
		int angleIndex = Mathf.RoundToInt(Mathf.Lerp(0, 8, angle / 360.0f));
		animator.SetInteger(hashed_I_Orientation, angleIndex);
	}

	public override void UpdateCustom(float deltaTime, float timeScale)
	{
		base.UpdateCustom(deltaTime, timeScale);
		lastDeltaTime = deltaTime;
		switch(troopState) {
		case TroopState.Attacking:
			UpdateAnimator(changedState);
			break;
		case TroopState.Idle:
			Idle();
			break;
		}
	}

	protected void Idle()
	{
		// changedState stays set until LateUpdateCustom clears it, so the weapon's last attack
		// fires while Idle is new.
		if(changedState && weapon != null) {
			weapon.PerformLastAttack();
		}

		// The angle advances by idleRotationSpeed × deltaTime and wraps once it passes 360.
		lastAngle += idleRotationSpeed * lastDeltaTime;
		if(lastAngle > 360) {
			lastAngle -= 360;
		}

		UpdateAnimator(changedState);
	}

	protected override void SetupAttack(Damageable[] targets, int targetsDetected)
	{
		if(targetsDetected == 0) {
			return;
		}

		// Unlike the base version, this ignores weapon readiness, and repeated detections while
		// attacking do not retarget.
		if(troopState == TroopState.Attacking) {
			return;
		}

		troopState = TroopState.Attacking;
		if(weapon != null) {
			weapon.AttackContinuous(targets[0]);
		}

		if(lookAtPosition != null) {
			lookAtPosition.targetTransform = targets[0].transform;
		}
	}
}

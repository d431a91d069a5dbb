/*
 * Drives a troop that moves only by hops. UpdateCustom dispatches on troopState: Idle waits
 * timeResting seconds and turns around if a raycast finds a wall ahead, Moving and Chasing launch
 * a hop through the ledge climber, and Jumping lasts until the climber reports ground again. When
 * a grabber is assigned, attacks go through it: SetupAttack stays on a victim already held or
 * grabs the first detected target, and a release reported by the grabber ends the attack and puts
 * the flea back into Jumping. Start must run before WallInFront, because it builds the filter and
 * offset that the raycast uses.
 */
using UnityEngine;

using GARNOVO.Math;

public class FleaSlug : Troop
{
	[SerializeField] protected new Collider2D collider = null;

	[SerializeField] protected VictimGrabber grabber = null;

	[Tooltip("Time resting in the ground")]
	[SerializeField] protected float timeResting = 1f;

	[Tooltip("Intended point to jump to, from the current position, that moves the flea around")]
	[SerializeField] protected Vector2 jumpOffset = new Vector2(1f, 1f);

	[Tooltip("Used to check walls in front and turn around")]
	[SerializeField] protected LayerMask obstaclesLayerMask = 0;
	[SerializeField] protected float wallDistanceOffset = 0.25f;

	/// <summary>
	/// Single-slot buffer, because WallInFront only needs to know whether anything was hit.
	/// </summary>
	protected RaycastHit2D[] hits = new RaycastHit2D[1];

	/// <summary>
	/// Collider centre in local space, captured once in Start so WallInFront casts from the body
	/// centre after any turn; it stays zero when no collider is set.
	/// </summary>
	protected Vector3 colliderOffset = new Vector3();

	protected ContactFilter2D contactFilter;


	protected override void Start()
	{
		base.Start();

		if (grabber != null)
			grabber.victimListeners += OnVictimGrabbedChanged;

		if (collider != null)
			colliderOffset = transform.InverseTransformPoint(collider.bounds.center);

		contactFilter = new ContactFilter2D();
		contactFilter.useLayerMask = true;
		contactFilter.SetLayerMask(obstaclesLayerMask);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		if (grabber != null)
			grabber.victimListeners -= OnVictimGrabbedChanged;
	}

	public override void Initialize()
	{
		base.Initialize();

		// With probability 0.5 the flea is flipped by TurnBack, so its starting facing is random.
		if (Random.value < 0.5f)
			TurnBack();
	}

	protected override void UpdateAnimator(bool changedState_ = false)
	{
		if (animator == null || !animator.isActiveAndEnabled)
			return;

		// Only Jumping counts as moving; Moving and Chasing just wait for a grounded frame to
		// launch a hop, so they do not set the flag.
		animator.SetBool(HashedParameters.B_MOVING, troopState == TroopState.Jumping);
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
			case TroopState.Chasing:
				Jump();
				break;
			case TroopState.Attacking:
				Attacking();
				break;
			case TroopState.Jumping:
				InTheAir();
				break;
			case TroopState.Dying:
				Dying();
				break;
			default:
				break;
		}

	}

	protected void Idle()
	{
		// The rest uses the fixed timeResting, and the wall check runs once, just before leaving
		// Idle, so the next hop heads away from the obstacle.
		if(timeInState > timeResting)
		{
			if (WallInFront())
				TurnBack();
			troopState = TroopState.Moving;
		}
	}

	protected void Jump()
	{
		if (ledgeClimber.IsGrounded())
		{
			// jumpOffset is local, so TransformPoint mirrors its x after a TurnBack: offset (1,1)
			// becomes one unit behind the original facing and one up. Passing false skips the
			// climber's clearance raycast.
			ledgeClimber.ClimbTo(transform.TransformPoint(jumpOffset), false);
			// Set even when ClimbTo refuses a ledge too high; the climber then still reports
			// ground, so InTheAir returns the flea to Idle on the next update.
			troopState = TroopState.Jumping;
		}
	}

	protected void InTheAir()
	{
		// A missing ledge climber counts as grounded, so the state falls back to Idle.
		if (ledgeClimber == null || ledgeClimber.IsGrounded())
			troopState = TroopState.Idle;
	}

	protected void Attacking()
	{
		if (shouldCleanUp)
		{
			if (weapon != null)
				weapon.PerformLastAttack();
		}
		else 
		if(changedState)
		{
			lastStateCall = Attacking;

			if (weapon != null)
				weapon.AttackContinuous();
			// Because of the changedState check, the continuous attack starts and movement stops
			// only on the first Attacking frame.
			StopMoving(false);
		}
	}

	protected void Dying()
	{
		// The victim is released once, on the first Dying frame, with the GrabberDied reason.
		if (changedState)
		{
			if (grabber != null)
				grabber.ReleaseVictim(VictimGrabber.ReleaseReason.GrabberDied);
		}
	}

	#region Utils
	public void TurnBack()
	{
		Vector3 euler = transform.eulerAngles;
		euler.y += 180f;
		// Wraps into 0–360: 0 becomes 180 and 180 becomes 0 (360 % 360), which reverses
		// transform.right for WallInFront and Jump.
		euler.y %= 360f;
		transform.eulerAngles = euler;
	}

	public bool WallInFront()
	{
		// Casts wallDistanceOffset units along the facing direction against obstaclesLayerMask
		// only; any hit counts as a wall.
		return Physics2D.Raycast(transform.TransformPoint(colliderOffset), transform.right, contactFilter, hits, wallDistanceOffset) > 0;
	}

	protected override void StopAttack()
	{
		base.StopAttack();

		if (grabber != null)
			grabber.ReleaseVictim(VictimGrabber.ReleaseReason.Other);
	}
	#endregion

	protected override void SetupAttack(Damageable[] targets, int targetsDetected)
	{
		if (grabber == null)
		{
			base.SetupAttack(targets, targetsDetected);
			return;
		}

		// No grabbing while resting or releasing a victim.
		if (targetsDetected == 0 || troopState == TroopState.Idle || troopState == TroopState.ReleasingVictim)
		{
			return;
		}

		Damageable victimGrabbed = grabber.grabbedVictim;

		// If the grabber already holds one of the detected targets, the flea stays in Attacking on
		// that victim instead of letting the base choose again.
		if (victimGrabbed != null)
		{
			for (int i = 0; i < targetsDetected; i++)
			{
				if (targets[i] == victimGrabbed)
				{
					troopState = TroopState.Attacking;
					return;
				}
			}
		}

		base.SetupAttack(targets, targetsDetected);

		// The grab happens only after the base class has put the troop into Attacking; targets[0]
		// exists because targetsDetected is above zero here.
		if (troopState == TroopState.Attacking)
			GrabToVictim(targets[0]);
	}

	protected void GrabToVictim(Damageable candidateVictim)
	{
		if (troopState == TroopState.GoingToStartPosition || troopState == TroopState.Idle || troopState == TroopState.ReleasingVictim)
			return;

		if (grabber == null)
			return;

		grabber.GrabToVictim(candidateVictim);
	}

	public override bool ShouldJump(Vector3 ledgePosition, out bool validDecision)
	{
		// Marks the answer as valid and declines, so LedgeClimber.ShouldGoTo returns false instead
		// of rolling climbProbability.
		validDecision = true;
		return false;
	}

	protected void OnVictimGrabbedChanged(VictimGrabber grabber, Damageable victimGrabbed, bool released, VictimGrabber.ReleaseReason reason)
	{
		if (released)
		{
			// A release stops the attack and sets Jumping, so InTheAir brings the flea back to
			// Idle once it is grounded.
			StopAttack();
			troopState = TroopState.Jumping;
		}
	}

}

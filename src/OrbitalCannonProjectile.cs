/*
 * A projectile that flies up out of the camera view, waits offscreen while a marker follows its
 * target, then re-enters from above the top edge and falls onto the target before exploding. A
 * state machine built in Awake drives these phases; Shot sets speed and target and enters Exiting,
 * and Update ticks the machine with in-game time. Lifetime expiry is overridden to do nothing, so
 * only Falling leads to the explosion: either by reaching the stored target position or, when
 * casting, by circle-casting each step against damageable and then impassable layers.
 */
using GARNOVO;
using UnityEngine;

public class OrbitalCannonProjectile : ExplosiveProjectile, ChasingProjectileInterface
{
	/// <summary>
	/// Integer identifiers used as the state machine's state keys.
	/// </summary>
	public class State
	{
		public const int Idle = 0;
		public const int Exiting = 1;
		public const int WaitingEnter = 2;
		public const int Falling = 3;
		public const int Exploding = 4;
		public const int Finished = 5;
	}

	[Tooltip("Explode directly on impact position (false) or cast a ray towards impassable objects to impact (true)?")]
	[SerializeField]
	protected bool castImpactPosition;
	[Tooltip("Seconds waiting on the outside")]
	[SerializeField]
	protected float timeToReenter = 1f;
	[Tooltip("Offset from the top border from where the projectiles are shot")]
	[SerializeField]
	protected float topOffset = 5f;
	[Tooltip("Seconds falling, before hitting the target. Gives a chance to avoid it even if it is in the players are in the top of the screen")]
	[SerializeField]
	protected float fallingTime = 2f;
	[SerializeField]
	protected bool alignWithDirection = true;
	[Tooltip("Activated when the projectile is about to fall")]
	[SerializeField] 
	protected GameObject targetMarker;

	protected Transform targetToHit;
	/// <summary>
	/// Offset from the target's transform to its collider's bounds centre, so the aim point is the
	/// body's centre rather than its pivot.
	/// </summary>
	protected Vector3 offset; 
	/// <summary>
	/// Last computed aim point; kept when the target becomes null.
	/// </summary>
	protected Vector3 targetPosition;

	protected FSM fsm;

	protected override void Awake()
	{
		base.Awake();

		fsm = new FSM();
		fsm.AddState(State.Idle);
		fsm.AddState(State.Exiting, Exiting);
		fsm.AddState(State.WaitingEnter, WaitingEnter);
		fsm.AddState(State.Falling, Falling, true);
		fsm.AddState(State.Exploding, Exploding);
		fsm.Setup(State.Idle);
	}

	protected override void Update()
	{
		fsm.Update(InGameTime.deltaTime);
	}

	protected  void Exiting(bool changedState, float timeInState, float deltaTime)
	{
		if (changedState && animator != null)
		{
			animator.SetBool(HashedParameters.B_SHOW, true);
		}

		bool isOutsideCamera = false;
		Camera camera = Camera.main;
		if (camera == null)
		{
			isOutsideCamera = true;
		}
		else
		{
			Vector3 viewPortPoint = camera.WorldToViewportPoint(transform.position);
			// Viewport coordinates lie in 0..1 inside the view, so leaving through any edge
			// counts; with no main camera the projectile counts as outside at once.
			if (viewPortPoint.x < 0d || viewPortPoint.x > 1 || viewPortPoint.y < 0 || viewPortPoint.y > 1)
			{
				isOutsideCamera = true;
			}
		}

		if (isOutsideCamera)
		{
			fsm.TransitionTo(State.WaitingEnter);
			return; 
		}

		// Moves along direction, which Shot always sets to straight up.
		transform.position += currentSpeed * direction * InGameTime.deltaTime;

		if (alignWithDirection)
		{
			transform.right = direction;
		}
	}

	protected  void WaitingEnter(bool changedState, float timeInState, float deltaTime)
	{
		// With timeToReenter 1, the first tick after more than one second in WaitingEnter starts
		// the fall; this check runs before the entry setup.
		if (timeInState > timeToReenter)
		{
			fsm.TransitionTo(State.Falling);
			return; 
		}

		if (changedState)
		{
			if (animator != null)
			{
				animator.SetBool(HashedParameters.B_SHOW, false);
			}
			if(targetMarker != null)
			{
				targetMarker.SetActive(true);
			}
		}

		if (targetToHit != null)
		{
			// Re-read every tick while waiting so the marker and aim point follow a moving target.
			targetPosition = targetToHit.position + offset; 
			if (targetMarker != null)
			{
				targetMarker.transform.position = targetPosition; 
			}
		}
	}

	protected void Falling(bool changedState, float timeInState, float deltaTime)
	{
		// A negative time in state hides the marker and skips all movement for this tick.
		if(timeInState < 0f )
		{
			if(targetMarker != null)
			{
				targetMarker.SetActive(false);
			}
			return;
		}

		if (changedState)
		{
			if (animator != null)
			{
				animator.SetBool(HashedParameters.B_SHOW, true);
			}
			// Entry placement: the target's x, snapped above the top edge of the view.
			Vector3 position = transform.position;
			position.x = this.targetPosition.x;
			position = GetTopPosition(position);

			if (!Mathf.Approximately(currentSpeed,0f))
			{
				// Worked example: distance 20 at speed 5 takes 4 s; with fallingTime 2 the speed
				// becomes 10 so the fall lasts 2 s. Distance 5 at speed 5 takes 1 s, so the start
				// is raised 5 units instead, making the fall 2 s at the original speed.
				float currentDistanceToTarget = (position - this.targetPosition).magnitude; 
				float expectedTime = currentDistanceToTarget / currentSpeed; 
				float timeSinceSpawned = expectedTime - this.fallingTime; 
				if (timeSinceSpawned < 0f)
				{
					position.y += -timeSinceSpawned * currentSpeed; 
				}
				else if (fallingTime > 0f)
				{
					currentSpeed = currentDistanceToTarget / this.fallingTime; 
				}
			}

			transform.position = position;

			// Aim is refreshed after placement: casting falls straight down, otherwise it heads
			// directly for the point.
			if(targetToHit != null)
			{
				targetPosition = targetToHit.position + offset; 
				if (castImpactPosition)
				{
					direction = Vector3.down; 
				}
				else
				{
					direction = (targetPosition - transform.position).normalized; 
				}
			}
		}

		if(castImpactPosition)
		{
			// The start of this step is saved so CheckImpacts casts across exactly the distance
			// just moved.
			lastPosition = transform.position;
			transform.position += direction * currentSpeed * InGameTime.deltaTime;
		}
		else
		{
			// MoveTowards never overshoots, which lets the arrival check below detect reaching the
			// point.
			transform.position = Vector3.MoveTowards(transform.position, targetPosition, currentSpeed * deltaTime);
		}

		if (alignWithDirection)
		{
			transform.right = direction;
		}

		if (targetMarker != null)
		{
			targetMarker.transform.position = targetPosition; 
		}

		if (castImpactPosition)
		{
			// Explodes on a cast hit, or once time in Falling passes lifeTime when lifeTime is
			// non-negative.
			if((timeInState > lifeTime && lifeTime >= 0f) || CheckImpacts(true))
			{
				fsm.TransitionTo(State.Exploding);
			}
		}
		else if(Mathf.Approximately((transform.position - targetPosition).sqrMagnitude, 0f))
		{
			fsm.TransitionTo(State.Exploding);
		}
	}

	protected  void Exploding(bool changedState, float timeInState, float deltaTime)
	{
		if(changedState)
		{
			if(targetMarker != null)
			{
				targetMarker.SetActive(false);
			}
			// The reverse of the travel direction is passed as the impact normal.
			DestroyOnImpact(transform.position, -direction);
		}
	}

	protected override void LifeTimeOver()
	{
		//We don't want the bomb to explode by itself - just within the state machine
	}

	public override void Shot(Vector3 direction_, float speed_, Transform shooter_, Damageable target)
	{
		currentSpeed = speed_;
		shooter = shooter_;
		// The given direction is ignored; every shot first rises straight up.
		direction = Vector3.up; 
		transform.right = direction; 
		if (target != null)
		{
			SetTarget(target.transform);
		}
		else
		{
			SetTarget(null);
		}

		// Enabled so Update keeps ticking the state machine.
		this.enabled = true; 

		fsm.TransitionTo(State.Exiting);
	}

	public void SetTarget(Transform target)
	{
		if (target != null)
		{
			targetToHit = target.transform;

			Collider2D collider = target.GetComponent<Collider2D>();
			offset = Vector3.zero;
			if (collider != null)
			{
				offset = collider.bounds.center - target.transform.position;
			}
		} 
		else
		{
			offset = Vector3.zero;
			targetToHit = null;
		}
	}

	protected Vector3 GetTopPosition(Vector3 position)
	{
		Camera camera = Camera.main;
		if (camera != null)
		{
			// Keeps x, moves to the top viewport edge, then topOffset world units higher; with no
			// main camera the position comes back unchanged.
			Vector3 viewportPosition = camera.WorldToViewportPoint(position);
			viewportPosition.y = 1f;
			position = camera.ViewportToWorldPoint(viewportPosition);
			position.y += topOffset;
		}
		return position;
	}

	public bool CheckImpacts(bool positionAtImpactPoint)
	{
		Vector2 lastPositionV2 = lastPosition;
		Vector2 currentPosition = transform.position;
		int hits = 0;
		// Casts from the previous position to the current one; damageables are tried first,
		// skipping null transforms and the shooter, and the first remaining hit counts.
		Vector2 shootingDirection = currentPosition - lastPositionV2;
		float distance = shootingDirection.magnitude;
		shootingDirection.Normalize();

		contactFilter.SetLayerMask(damageableLayerMask);

		hits = Physics2D.CircleCast(lastPositionV2, radius, shootingDirection, contactFilter, targetsHit, distance);
		if (hits > 0)
		{
			Transform owner = (shooter == null) ? null : shooter;

			for (int i = 0; i < hits && i < targetsHit.Length; i++)
			{
				RaycastHit2D hit = targetsHit[i];
				Transform hitTransform = hit.transform;

				if (hitTransform == null)
				{
					continue;
				}

				if (shooter != null && hitTransform == owner)
				{
					continue;
				}

				if(positionAtImpactPoint)
				{
					transform.position = hit.point;
				}
				return true;
			}
		}

		// Only when no damageable hit counted, impassable objects are cast for, and the first
		// hit's point is used.
		contactFilter.SetLayerMask(impassableLayerMask);

		hits = Physics2D.CircleCast(lastPositionV2, radius, shootingDirection, contactFilter, targetsHit, distance);

		if (hits > 0 && positionAtImpactPoint)
		{
			transform.position = targetsHit[0].point;
		}
		return hits > 0;
	}
}

/*
 * A troop that hangs above the ground and slams onto it. A detected target, or Idle itself when
 * there is no range detector, starts the run: it lowers to a stop point, waits, drops at attack
 * speed to the landing point while its kill detector forces death on anything found, shakes the
 * screen, waits, rises back to its initial position and returns to Idle. UpdateCustom calls one
 * state method per frame, and MoveToPosition switches state once the moved transform arrives.
 * Initialize takes the landing and stop points from a raycast along the troop's down direction.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class Smasha:Troop
{




    public LayerMask		groundsLayerMask;

    public TargetsRangeDetector killDetector;
    /// <summary>
    /// All movement is applied to this transform, and Initialize takes initialPosition from it.
    /// </summary>
    [SerializeField] protected Transform	transformToMove;
	public GameObject		landingSpotObject;
	public Animator			landingSpotAnimator;

	public float			lowerSpeed = 0.5f;
	public float			riseSpeed = 0.75f;
	public float			attackSpeed = 10.0f;
	public float			secondsAfterAttack = 2.0f;
	/// <summary>
	/// The sign picks the path. Above 0, the troop lowers first and then waits that many seconds.
	/// At 0 or below, it skips lowering and WaitingBeforeAttack waits for animatorChanged instead.
	/// </summary>
	[Tooltip("If set to 0 or below, it waits in Idle before directly attacking, instead of moving down first")]
	public float			secondsWaiting = 0.5f;
	public float			distanceToStop = 2.0f;
	public float			landingShakeIntensity = 4;

	public Vector3			stopPosition { get; protected set; }
	public Vector3			landingPosition { get; protected set; }




	/// <summary>
	/// The kill detector stays off until Attacking. The rotation is saved around base.Initialize
	/// and restored afterwards, and removing the listener before adding it keeps a single
	/// subscription.
	/// </summary>
	public override void Initialize()
	{
		if(isInitialized)
		{
			return;
		}

		if(killDetector != null)
		{
			killDetector.enabled = false;
		}

		var currentRotation = transform.rotation;
		base.Initialize();

		initialPosition = transformToMove.position;
		transform.rotation = currentRotation;

		if(killDetector != null)
		{
			killDetector.listeners -= OnVictimsDetected;
			killDetector.listeners += OnVictimsDetected;
		}

		RecalculateLandingPosition();
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		if(killDetector != null)
		{
			killDetector.listeners -= OnVictimsDetected;
		}
	}


	protected override void UpdateAnimator(bool changedState_ = false)
	{
		if(animator==null || !animator.isActiveAndEnabled) return;

		// WaitingEndOfAttack has no case, so B_ATTACK stays true until Rising clears it.
		switch(troopState)
        {
            case TroopState.Idle:
                animator.SetBool(HashedParameters.B_MOVING, false);
                break;

            case TroopState.Moving:
            case TroopState.Chasing:
                animator.SetBool(HashedParameters.B_MOVING, true);
                break;

			case TroopState.WaitingBeforeAttack:
				animator.SetBool(HashedParameters.B_MOVING, true);
				break;

			case TroopState.Attacking:
                animator.SetBool(HashedParameters.B_MOVING, false);
                animator.SetBool(HashedParameters.B_ATTACK, true);
                break;

			case TroopState.Rising:
				animator.SetBool(HashedParameters.B_MOVING, true);
				animator.SetBool(HashedParameters.B_ATTACK, false);
				break;

			default:
                break;
        }

		// Coming back from Limbo sets the alive flag again so the animator leaves its death
		// pose.
		if(previousState==TroopState.Limbo)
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

			case TroopState.WaitingBeforeAttack:
				WaitingBeforeAttack();
				break;

			case TroopState.Attacking:
				Attacking();
				break;

			case TroopState.WaitingEndOfAttack:
				WaitingEndOfAttack();
				break;

			case TroopState.Rising:
				Rising();
				break;

			default:
                break;
        }
	}



	
	void Idle()
	{
		if(shouldCleanUp)
		{
			if(rangeDetector!=null)
			{
				rangeDetector.enabled = false;
			}

			return;
		}

		if(changedState)
		{
			lastStateCall = Idle;

			if(rangeDetector!=null)
			{
				rangeDetector.enabled = true;
			}
		}

		// Without a range detector, Idle starts the attack itself. Example: a secondsWaiting of
		// -1.5 stays in Idle for 1.5 seconds and then goes to WaitingBeforeAttack, while a
		// positive value goes straight to Moving.
		if(rangeDetector==null)
		{
			if(secondsWaiting<=0)
			{
				if(timeInState>Mathf.Abs(secondsWaiting))
				{
					troopState = TroopState.WaitingBeforeAttack;
				}
			}
			else
			{
				troopState = TroopState.Moving;
			}
		}			
	}

	void Moving()
	{
		MoveToPosition(stopPosition, lowerSpeed, TroopState.WaitingBeforeAttack);
	}

	void WaitingBeforeAttack()
	{
		if(secondsWaiting<=0)
		{
			// animatorChanged is cleared here, so one animator signal moves the troop on only
			// once.
			if(animatorChanged)
			{
				animatorChanged = false;
				troopState = TroopState.Attacking;	 
			}
		}
		else if(timeInState>secondsWaiting) 
		{
			troopState = TroopState.Attacking;			
		}
	}

	void Rising()
	{
		MoveToPosition(initialPosition, riseSpeed, TroopState.Idle);
	}

	void Attacking()
	{
		if(shouldCleanUp)
		{
			killDetector.enabled = false;
			return;
		}

		if(changedState)
		{
			lastStateCall = Attacking;
			killDetector.enabled = true;
		}
		
		MoveToPosition(landingPosition, attackSpeed, TroopState.WaitingEndOfAttack);
	}

	void WaitingEndOfAttack()
	{
		// Screen shake and the landing spot trigger fire once, on the first frame after landing.
		if(changedState)
		{
			Shake.ScreenShake(landingShakeIntensity,1.0f, transform.up, 0, 0.1f);

			if(landingSpotAnimator!=null)
			{
				landingSpotAnimator.SetTrigger(HashedParameters.TR_GENERIC);
			}
		}

		if(timeInState>secondsAfterAttack)
		{
			troopState = TroopState.Rising;			
		}
	}




	public override void ContinueMoving(bool changeState = false)
	{
		// there is no moving continuously in this.
	}

	protected void OnVictimsDetected(TargetsRangeDetector detector)
	{
		int _targetsDetected = detector.targetsDetected;
		
		if(_targetsDetected==0)
		{
			return;
		}

		Damageable[] _targetsInRange = detector.targets;
		// If ForceDeath shrinks the detector's list, i moves back by the shrink so the same slot
		// is read again, and Mathf.Max keeps i from going under 0.
		for(int i=0; i<detector.targetsDetected; i=Mathf.Max(-1, i)+1)
		{
			_targetsInRange[i].ForceDeath(transform, true);

			i -= (_targetsDetected-detector.targetsDetected);
			_targetsDetected = detector.targetsDetected;
		}
	}
	
	void MoveToPosition(Vector3 position, float speed, int targetState)
	{
		// MoveTowards never passes the goal and returns it exactly once it is within reach, so the
		// equality below holds on arrival. Example: an attackSpeed of 10 with a deltaTime of 0.02
		// covers 0.2 units per frame.
		transformToMove.position = Vector3.MoveTowards(transformToMove.position, position, speed*InGameTime.deltaTime);
		
		if(transformToMove.position==position)
		{
			troopState = targetState;
		}
	}

	public void RecalculateLandingPosition()
	{
		Vector3 landingNormal = Vector3.up;

		// Casts 100 units along the troop's down direction on the ground layers. Hits whose root
		// is this troop are skipped, and the first remaining hit gives the landing point and
		// surface normal.
		var raycastHits = Physics2D.RaycastAll(transform.position,-transform.up, 100.0f, groundsLayerMask);
		int i;
		for(i=0;i<raycastHits.Length;++i)
		{
			RaycastHit2D raycastHit	= raycastHits[i];

			if(raycastHit.transform.root==transform)
			{
				continue;
			}

			landingPosition	= raycastHit.point;
			landingNormal		= raycastHit.normal;
			break;
		}

		// The index reaches the array length only when no usable hit broke the loop; the landing
		// point then falls back to 1 unit below the troop.
		if(i>=raycastHits.Length)
		{
			landingPosition = transform.position - transform.up*1.0f;
			landingNormal = -transform.up;
		}

		// Example: a landing point at (0,0) with up (0,1) and a distanceToStop of 2 puts the stop
		// point at (0,2).
		stopPosition = (Vector3)landingPosition	+ transform.up*distanceToStop;

		if(landingSpotObject!=null)
		{
			Transform landingSpotTransform = landingSpotObject.transform;
			if(landingSpotTransform!=null)
			{
				landingSpotTransform.position = landingPosition;
				landingSpotTransform.up = landingNormal;
			}
		}
	}

	/// <summary>
	/// A target detected while idle starts the same sequence as Idle does without a detector.
	/// </summary>
	public override void OnTargetDetected(TargetsRangeDetector detector)
    {
        if(isFinished)
        {
            return;
        }
        else if(detector.targetsDetected==0)
        {
            return;
        }
        else if(troopState!=TroopState.Idle)
        {
            return;
        }

		// Unlike Idle's own path, a secondsWaiting of 0 or below goes to WaitingBeforeAttack at
		// once, without first waiting in Idle.
		if(secondsWaiting<=0)
		{
			troopState = TroopState.WaitingBeforeAttack;
		}
		else
		{
        	troopState = TroopState.Moving;
		}
    }	

}

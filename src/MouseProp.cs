/*
 * Drives a wandering mouse with a five-state machine: idle, moving, hiding, hidden and showing.
 * Update advances the FSM by in-game delta time. Idle, moving and hidden each pick a randomized
 * duration on entry and move on when it runs out, while hiding and showing wait for the animation
 * to call OnAnimationEnded. While moving, a short ray along transform.right makes the mouse turn
 * back at walls. The hole detector callback can send a moving mouse into a MouseHole. HideMouse
 * reserves a place there, and Showing later frees it through LeaveMouse.
 */
using UnityEngine;
using GARNOVO;

public class MouseProp : MonoBehaviour
{
    [SerializeField]
    protected SteeringAgent agent = null;

    [SerializeField]
    protected LayerMask obstaclesLayerMask;
    protected int obstaclesLayerMaskValue;

    [SerializeField]
    protected Vector3 raycastOriginOffset = Vector3.zero;

    [SerializeField]
    protected AreaRangeDetector holesDetector = null;

    [SerializeField]
    protected Animator animator = null;

    protected MouseHole currentHole = null;

    protected FSM fsm = null;

    protected const int State_Idle = 0;
    protected const int State_Moving = 1;
    protected const int State_Hiding = 2;
    protected const int State_Hidden = 3;
    protected const int State_Showing = 4;

    [Tooltip("Once a hole is found, chances of the mouse getting into it")]
    [SerializeField]
    protected float enterHoleRatio = 0.75f;

    [SerializeField]
    protected float secondsRunning = 5f;

    [SerializeField]
    protected float secondsIdle = 2f;

    [SerializeField]
    protected float secondsHidden = 3f;

    protected float targetTimeInState = 1f;

    /// <summary>
    /// Minimum seconds the FSM must have spent in its current state before OnHoleDetected will hide
    /// the mouse.
    /// </summary>
    protected float timeBeforeNewMouseHole = 1f;

    /// <summary>
    /// One-slot buffer reused by RaycastNonAlloc, so at most one hit is stored and no array is
    /// allocated each frame.
    /// </summary>
    protected RaycastHit2D[] hit = new RaycastHit2D[1];

    [SerializeField]
    protected float distanceToWall = 0.3f;


    // Use this for initialization
    void Awake ()
    {
        fsm = new FSM();
        fsm.AddState(State_Idle, Idle);
        fsm.AddState(State_Moving, Moving, true);
        fsm.AddState(State_Hiding, Hiding);
        fsm.AddState(State_Hidden, Hidden);
        fsm.AddState(State_Showing, Showing);

        // The mask's integer value is read once here and reused by every raycast.
        obstaclesLayerMaskValue = obstaclesLayerMask.value;

        if (holesDetector != null)
        {
            holesDetector.listeners += OnHoleDetected;
        }
    }

    void OnDestroy()
    {
        if (holesDetector != null)
        {
            holesDetector.listeners -= OnHoleDetected;
        }
    }
	
    void Start()
    {
        fsm.Setup(State_Moving);
    }

	// Update is called once per frame
	void Update ()
    {
        fsm.Update(InGameTime.deltaTime);
	}

    protected void Idle(bool changedState, float timeInState, float deltaTime)
    {
        if (changedState)
        {
            // Durations vary by 25% either way: with secondsIdle at 2, the pause lasts between 1.5
            // and 2.5 seconds.
            targetTimeInState = Random.Range(secondsIdle * 0.75f, secondsIdle * 1.25f);
            if (animator != null)
            {
                animator.SetBool(HashedParameters.B_MOVING, false);
            }
        }

        if (timeInState > targetTimeInState)
        {
            fsm.TransitionTo(State_Moving);
        }
    }

    protected void Moving(bool changedState, float timeInState, float deltaTime)
    {
        if (changedState)
        {
            if (agent != null)
            {
                agent.Play();
            }
            // With secondsRunning at 5, a run lasts 3.75 to 6.25 seconds. A coin flip then decides
            // whether the mouse sets off in the reverse direction.
            targetTimeInState = Random.Range(secondsRunning * 0.75f, secondsRunning * 1.25f);

            if (Random.value < 0.5f)
            {
                TurnBack();
            }

            if (animator != null)
            {
                animator.SetBool(HashedParameters.B_MOVING, true);
            }
        }

        if (timeInState < 0f)
        {
            if (agent != null)
            {
                agent.Stop();
            }
                                    
            if (animator != null)
            {
                animator.SetBool(HashedParameters.B_MOVING, false);
            }
        }
        else if (timeInState > targetTimeInState)
        {
            fsm.TransitionTo(State_Idle);
            return;
        }

        // Casts distanceToWall units along the facing direction from the offset origin, against
        // obstacle layers only. Any hit flips the mouse so it walks the other way.
        int found = Physics2D.RaycastNonAlloc(transform.position + raycastOriginOffset, transform.right, hit, distanceToWall, obstaclesLayerMaskValue);

        if (found > 0)
        {
            TurnBack();
        }
    }

    protected void Hiding(bool changedState, float timeInState, float deltaTime)
    {
        if (changedState)
        {
            if (currentHole != null)
            {
                // The mouse snaps onto the hole but keeps its own z, so its depth does not change.
                var position = currentHole.transform.position;
                position.z = transform.position.z;
                transform.position = position;
            }

            if (animator != null)
            {
                animator.SetTrigger(HashedParameters.TR_HIDE);
            }
        }
    }

    protected void Hidden(bool changedState, float timeInState, float deltaTime)
    {
        if (changedState)
        {
            // With secondsHidden at 3, the mouse stays inside for 2.25 to 3.75 seconds before
            // showing.
            targetTimeInState = Random.Range(secondsHidden * 0.75f, secondsHidden * 1.25f);                        
        }

        if (timeInState > targetTimeInState)
        {
            fsm.TransitionTo(State_Showing);
        }
    }

    protected void Showing(bool changedState, float timeInState, float deltaTime)
    {
        if (changedState)
        {
            if (currentHole != null)
            {
                // The place is freed as soon as showing begins, so the hole can take another mouse
                // while this one plays its exit animation.
                currentHole.LeaveMouse(this);
                currentHole = null;
            }

            if (animator != null)
            {
                animator.SetTrigger(HashedParameters.TR_SHOW);
            }
        }
    }

    protected void TurnBack()
    {
        // Adds 180 degrees of yaw and wraps the result into 0 to 360: 270 becomes 450, then 90.
        // Turning about y reverses transform.right, which the wall raycast uses.
        var angles = transform.eulerAngles;
        angles.y = angles.y + 180;
        if (angles.y >= 360)
        {
            angles.y -= 360;
        }
        transform.eulerAngles = angles;
    }

    //Message Sent from Animation
    public void OnAnimationEnded()
    {        
        // Hiding finishes into hidden and showing finishes into moving. The end of an animation in
        // any other state is ignored.
        switch (fsm.state)
        {
            case State_Hiding:
                fsm.TransitionTo(State_Hidden);
                break;
            case State_Showing:
                fsm.TransitionTo(State_Moving);
                break;
            default:
                break;
        }
    }

    private void OnHoleDetected(AreaRangeDetector detector)
    {
        int count = detector.targetsDetected;
        // Returns when nothing is detected, when the enterHoleRatio roll fails, or when the mouse
        // is not moving. At 0.75, about one detection in four is ignored.
        if (count == 0 || Random.value > enterHoleRatio || fsm.state != State_Moving)
        {
            return;
        }

        if (fsm.TimeInState() < timeBeforeNewMouseHole)
        {
            return;
        }
        
        // Tries the detected entities in order and hides in the first hole that still has room. A
        // full hole returns false, and the next entity is tried.
        for (int i = 0; i < count; i++)
        {
            var hole = detector.entities[i].GetComponent<MouseHole>();
            if (hole != null)
            {
                if (hole.HideMouse(this))
                {
                    currentHole = hole;
                    fsm.TransitionTo(State_Hiding);
                    break;
                }
            }
        }
        
    }
}

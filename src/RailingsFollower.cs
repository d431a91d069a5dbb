/*
 * Moves a GameObject along the world points of a Railings component, switching between a waiting
 * state and a moving state from Update. Start copies the railings points into path and places the
 * object on the first point or on a random point of the path. Once the LevelManager reports that
 * the level has started, Start calls MoveToStart; other components can also call MoveToStart,
 * HeadToPoint and UpdatePath to reset or redirect the follower. While moving, currentSpeed ramps
 * up by acceleration toward speed, and on reaching targetPosition the next index comes from
 * indexIncrement, which reverses, loops or jumps back to the start at the ends. Three delegate
 * fields notify listeners of state changes, stops and path ends.
 */
using UnityEngine;

// A component that can be used to follow a Railings component based on their points
// That component will be responsible for movement and position only
public class RailingsFollower : MonoBehaviour
{
    /// <summary>
    /// Signature shared by the three listener fields; the follower passes itself, so one handler
    /// can serve several followers.
    /// </summary>
    public delegate void FollowerEvent(RailingsFollower follower);

    /// <summary>
    /// Values stored in state; the switch in Update handles only these two, so any other value
    /// leaves the follower idle.
    /// </summary>
    public class State
    {
        public const int Waiting = 0;
        public const int Moving = 1;
    }

    /// <summary>
    /// Source of the points; when null, UpdatePath sets an empty path and Update does nothing,
    /// because it needs at least two points.
    /// </summary>
    public Railings railings;

    // Properties
    public Vector3[] path { get; protected set; }

    // Movement parameters
    public float speed = 1.0f;
    /// <summary>
    /// Units per second added to currentSpeed on each moving frame; e.g. acceleration 2 with speed
    /// 1 reaches full speed after 0.5 s.
    /// </summary>
    public float acceleration = 1.0f;

    /// <summary>
    /// Reset to 0 on entering Waiting unless continuousMovement is set, and again on each end
    /// reached, so with continuous movement the speed carries across stops.
    /// </summary>
    public float currentSpeed { get; protected set; }

    // Position
    public int currentIndex { get; protected set; }
    /// <summary>
    /// +1 walks forward through path and -1 walks backward; Moving flips it at the ends, and
    /// HeadToPoint points it toward the requested index.
    /// </summary>
    protected int mIndexIncrement = 1;
    public int indexIncrement
    {
        get { return mIndexIncrement; }
        protected set { mIndexIncrement = value; }
    }

    /// <summary>
    /// Moving compares transform.position to this exactly, which works because Vector3.MoveTowards
    /// lands on the target once the remaining distance fits within one step.
    /// </summary>
    public Vector3 targetPosition { get; protected set; }

    // Parameters
    [Tooltip("Start at a random position in the path?")]
    [SerializeField]
    protected bool startAtRandomPosition = false;

    /// <summary>
    /// Waiting leaves once timeInState exceeds this; with 0 the follower still spends one frame in
    /// Waiting, because timeInState is only advanced after the state handler runs.
    /// </summary>
    [Tooltip("Seconds idle at each stop")]
    public float idleTimeAtStops;
    [Tooltip("Should stop when an end is reached?")]
    public bool shouldStopAtEnd = false;
    [Tooltip("Should go back to the starting position when it reaches the end?")]
    public bool jumpToStartOnEnd = false;

    /// <summary>
    /// When true, Waiting hands over to Moving on its first frame and keeps currentSpeed, so the
    /// follower glides through stops.
    /// </summary>
    [Tooltip("Should \"arrive\" at each stop, or make the whole path continuously (true)?")]
    public bool continuousMovement = false;

    // Internal state
    protected int mState = 0;
    /// <summary>
    /// Seconds since the last state change; the state setter resets it and Update advances it by
    /// InGameTime.deltaTime after each handler call.
    /// </summary>
    protected float timeInState = 0.0f;
    /// <summary>
    /// True on the first frame a handler runs after a transition, so Waiting and Moving can do
    /// one-time entry work.
    /// </summary>
    protected bool changedState = false;
    /// <summary>
    /// Assigning the current value does nothing, so the timers and entry work restart only on a
    /// real transition; since mState starts at Waiting, the Waiting assignment in Start raises no
    /// entry.
    /// </summary>
    public int state
    {
        get { return mState; }
        set
        {
            if (mState != value)
            {
                mState = value;
                timeInState = 0.0f;
                changedState = true;
            }
        }
    }
    /// <summary>
    /// Read by moveListeners handlers to learn which state has just been entered.
    /// </summary>
    public bool isMoving
    {
        get { return (state == State.Moving); }
    }

    // Events
    public FollowerEvent endReachedListeners;
    /// <summary>
    /// Raised each time targetPosition is reached, before the next target is chosen, so
    /// currentIndex still names the point that was just reached.
    /// </summary>
    public FollowerEvent stopReachedListeners;
    /// <summary>
    /// Raised on the first frame of each Waiting or Moving phase, not on every frame.
    /// </summary>
    public FollowerEvent moveListeners;

    // Update
    void Start()
    {
        // Asks the railings to recompute their points before copying them, so the path matches the
        // railings at the moment this component starts.
        UpdatePath(true);
        indexIncrement = 1;
        currentIndex = 0;

        // An empty path leaves the follower where it is.
        if (path.Length > 0)
        {
            targetPosition = path[currentIndex];
        }
        else
        {
            targetPosition = transform.position;
        }

        // Start at random position option
        if (startAtRandomPosition)
        {
            // currentIndex stays 0 here, so this only changes where the object is placed, not
            // which point it heads to first.
            targetPosition = railings.RandomPositionInPath();
        }

        // Initial position
        transform.position = targetPosition;

        // State
        state = State.Waiting;

        // Delayed initialization - only to handle position of followers
        LevelManager levelManager = LevelManager.instance;
        // Without a LevelManager, MoveToStart is never called from Start and the follower keeps
        // the placement done above.
        if (levelManager != null)
        {
            if (!levelManager.started)
            {
                // Deferred until the level starts; OnDestroy removes this handler again.
                levelManager.startListeners += OnLevelStarted;
            }
            else
            {
                OnLevelStarted();
            }
        }
    }

    void OnDestroy()
    {
        // Removing a handler that was never added is harmless for a C# delegate, so this needs no
        // record of whether Start subscribed.
        if (LevelManager.instanceAvailable)
        {
            LevelManager levelManager = LevelManager.instance;
            levelManager.startListeners -= OnLevelStarted;
        }
    }

    protected void OnLevelStarted()
    {
        // With startAtRandomPosition, positioning is bypassed: the object stays at the random spot
        // while UpdatePath retargets path[0], so the first leg runs from that spot to the first
        // point.
        MoveToStart(startAtRandomPosition);
    }

    void Update()
    {
        // Paths with fewer than two points freeze the follower completely, including timeInState.
        if (path.Length >= 2)
        {
            int prevState = state;
            switch (state)
            {
                case State.Waiting:
                    Waiting();
                    break;
                case State.Moving:
                    Moving();
                    break;
            }

            // If the handler switched state, changedState stays true so that the new state's
            // handler sees its own entry frame next Update.
            if (prevState == state)
            {
                changedState = false;
            }

            timeInState += InGameTime.deltaTime;
        }
    }

    protected void Waiting()
    {
        if (changedState)
        {
            if (!continuousMovement)
            {
                currentSpeed = 0.0f;
            }

            if (moveListeners != null)
            {
                moveListeners(this);
            }
        }

        // Leaves on the first frame when continuousMovement is set; otherwise leaves after
        // idleTimeAtStops seconds.
        if (continuousMovement || timeInState > idleTimeAtStops)
        {
            state = State.Moving;
        }
    }

    protected void Moving()
    {
        if (changedState)
        {
            if (moveListeners != null)
            {
                moveListeners(this);
            }
        }

        // Linear ramp capped at speed; e.g. acceleration 1 and speed 3 give 0.5 after half a
        // second and stay at 3 from the third second on.
        currentSpeed += acceleration * InGameTime.deltaTime;
        currentSpeed = Mathf.Min(currentSpeed, speed);

        // MoveTowards never overshoots, so the equality check below becomes true on the frame
        // where the remaining distance fits within this step.
        transform.position = Vector3.MoveTowards(transform.position, targetPosition, currentSpeed * InGameTime.deltaTime);

        if (transform.position == targetPosition)
        {
            state = State.Waiting;

            if (stopReachedListeners != null)
            {
                stopReachedListeners(this);
            }

            // At the last point, the end is reported only when walking forward; a follower walking
            // backward never reaches this branch with a negative increment.
            if (currentIndex == path.Length - 1)
            {
                // Forward - END
                if (indexIncrement > 0)
                {
                    // With shouldStopAtEnd, EndReached disables the component, and the return
                    // leaves currentIndex and targetPosition on the last point.
                    EndReached();
                    if (shouldStopAtEnd) return;
                }

                // Should jump to start or invert indexIncrement?
                if (jumpToStartOnEnd)
                {
                    // Index -1 plus an increment of 1 lands on index 0, where the follower is
                    // placed directly.
                    currentIndex = -1;
                    indexIncrement = 1;
                    // The follower is already on path[0] when index 0 becomes the target, so the
                    // next Moving phase arrives at once and raises one more stop at index 0 before
                    // heading to index 1.
                    transform.position = path[0];
                }
                else
                {
                    // Fully closed - continue the loop
                    if (railings != null && railings.closeLoop)
                    {
                        currentIndex = -1;    // Will be incremented below
                    }
                    else
                    {
                        indexIncrement = -1;  // Move backwards
                    }
                }
            }
            else if (currentIndex == 0)
            {
                // Backwards - END
                if (indexIncrement < 0)
                {
                    // Arriving at index 0 while walking backward is an end; arriving there
                    // forward, after a jump or a loop, just continues.
                    EndReached();
                    if (shouldStopAtEnd) return;
                }

                indexIncrement = 1;     // Ahead
            }

            // Move to next
            currentIndex += indexIncrement;
            // Example with 3 points and no loop or jump: the indices run 0,1,2,1,0,1,… and
            // EndReached fires on each arrival at 2 and on each backward arrival at 0.
            targetPosition = path[currentIndex];
        }
    }

    /// <summary>
    /// Resets speed, so the next leg starts from rest even with continuousMovement; listeners are
    /// called before the component may be disabled.
    /// </summary>
    protected void EndReached()
    {
        currentSpeed = 0.0f;

        if (endReachedListeners != null)
        {
            endReachedListeners(this);
        }

        if (shouldStopAtEnd)
        {
            enabled = false;
        }
    }

    // Public methods
    public void MoveToStart(bool bypassPositioning = false)
    {
        // Without railings, this leaves the index, path and enabled flag unchanged.
        if (railings == null) return;

        currentIndex = 0;

        // Uses the railings' current points without recomputing them, then retargets index 0.
        UpdatePath(false);
        indexIncrement = 1;

        // Re-enables a follower that EndReached or another component disabled; the state value
        // itself is not reset.
        enabled = true;

        // Initilize position if not bypassed
        if(!bypassPositioning)
        {
             // Without bypassPositioning, the object snaps to the first railings point; otherwise
             // it travels there from its current position.
             if(railings.worldTrailPoints != null && railings.worldTrailPoints.Length > 0)
             {
                transform.position = railings.worldTrailPoints[0];
             }
        }
    }

    /// <summary>
    /// Only sets the direction and the next target one step toward pointIndex; the follower does
    /// not halt at pointIndex and keeps walking in that direction through later stops under the
    /// usual end rules.
    /// </summary>
    public void HeadToPoint(int pointIndex)
    {
        if (pointIndex >= path.Length) return;
        if (currentIndex == pointIndex) return;

        if (currentIndex < pointIndex)
        {
            indexIncrement = 1;
        }
        else
        {
            indexIncrement = -1;
        }
        currentIndex += indexIncrement;
        targetPosition = path[currentIndex];
    }

    /// <summary>
    /// Replaces path with the railings' world points, or with an empty array when railings is null,
    /// then clamps currentIndex to the new length and retargets it.
    /// </summary>
    public void UpdatePath(bool updateRailings = true)
    {
        if (railings != null)
        {
            if (updateRailings)
            {
                railings.UpdatePoints();
            }
            this.path = railings.worldTrailPoints;
        }
        else
        {
            this.path = new Vector3[0];
        }

        currentIndex = Mathf.Min(currentIndex, path.Length - 1);    // Just to make sure
        // With an empty path, the clamp above yields -1, and targetPosition keeps its previous
        // value.
        if (currentIndex >= 0)
        {
            targetPosition = path[currentIndex];
        }
    }
}

using UnityEngine;

/// <summary>
/// Industrial elevators travel between stops given as transforms. All players need to be inside for this type of elevator to work. Also, these
/// elevators can be locked by bosses, forcing the player to use an alternative way.<br/>
/// When an industrial elevator has all players inside, it is operational by default; this is, it has to be locked for the player to stop using
/// it.
/// </summary>
public class ElevatorIndustrial : Elevator
{
    #region Fields
    public PlayerDetector playerDetector;
    public Transform[] stops = new Transform[0];

    public UnityEngine.Events.UnityEvent moveStartEvents;
    public UnityEngine.Events.UnityEvent stopReachedEvents;
    [SerializeField]
    protected Animator animator;
    protected bool arePlayersInside;
    #endregion

    #region Properties
    /// <summary>
    /// Indicates that this elevator is currently operative and can be triggered by the player. Useful when elevators may or may not work depending on some external condition.<br/>
    /// For industrial elevators, this requires both the operative status and the players being inside it. Otherwise, the runtime result of this field is always false.
    /// </summary>
    public override bool operative
    {
        // Reports false whenever not all players are inside, even if unlocked.
        get { return base.operative && arePlayersInside; }
        protected set
        {
            base.operative = value;
            if (availableListeners != null)
            {
                // Changing the lock state notifies switches at once instead of waiting for the
                // next move or timeout.
                availableListeners.Invoke(this, !isMoving && operative);
            }
        }
    }

    /// <summary>
    /// Is the elevator moving? Changes also trigger the move start events and update the animator.
    /// </summary>
    public override bool isMoving
    {
        get
        {
            return base.isMoving;
        }

        protected set
        {
            // Skipping unchanged values keeps moveStartEvents and the animator from firing
            // repeatedly.
            if (mIsMoving == value)
            {
                return;
            }
            base.isMoving = value;
            if (isMoving)
            {
                // IMPORTANT: all animations should start with the door closed
                moveStartEvents.Invoke();
            }
            if (animator != null)
            {
                animator.SetBool(HashedParameters.B_MOVING, isMoving);
            }
        }
    }
    #endregion

    #region Metods
    #region Messages
    protected override void Start()
    {
        // Stops are the indices of the stops array, so floor N means stops[N].
        stopsIndices = new int[stops.Length];
        for (int i = 0; i < stopsIndices.Length; i++)
        {
            stopsIndices[i] = i;
        }

        if (playerDetector != null)
        {
            playerDetector.listeners += OnPlayersDetected;
            int numPlayers = PlayerActionManager.GetPlayers().Length;
            // With zero players this stays false, so the elevator is never operative in that case.
            arePlayersInside = numPlayers > 0 && numPlayers == playerDetector.numberOfPlayersDetected;
        }
        else
        {
            arePlayersInside = true;
        }
        base.Start();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (playerDetector != null)
        {
            playerDetector.listeners -= OnPlayersDetected;
        }
    }
    #endregion

    public void Lock()
    {
        operative = false;
        if (animator != null)
        {
            animator.SetBool(HashedParameters.B_OPERATIVE, operative);
        }
    }

    public void Unlock()
    {
        operative = true;
        if (animator != null)
        {
            animator.SetBool(HashedParameters.B_OPERATIVE, operative);
        }
    }

    /// <summary>
    /// Checks if the elevator can go to any floor taking into account the following rules: elevator not moving + elevator unlocked + (no player zone detector or all players inside detector).
    /// </summary>
    /// <returns>True if it can go, false otherwise</returns>
    public bool CanStartToMove()
    {
        if (isMoving || !operative)
        {
            return false;
        }
        if (playerDetector == null)
        {
            return true;
        }
        if (!playerDetector.PlayersInside())
        {
            return false;
        }
        int numPlayers = PlayerActionManager.GetPlayers().Length;
        return numPlayers > 0 && numPlayers == playerDetector.numberOfPlayersDetected;
    }

    protected override void OnStopReached()
    {
        base.OnStopReached();
        // Arriving with not every player inside locks the elevator; only Unlock makes it operative
        // again.
        if (!CanStartToMove())
        {
            Lock();
        }
        stopReachedEvents.Invoke();
    }

    protected override Vector3 PositionForFloor(int floor)
    {
        for (int i = 0; i < stopsIndices.Length; i++)
        {
            if (stopsIndices[i] == floor)
            {
                return stops[i].position;
            }
        }
        // A floor outside the stop indices falls back to firstFloorPosition.
        return firstFloorPosition;
    }

    #region Delegates
    protected void OnPlayersDetected(PlayerDetector detector)
    {
        bool available = !isMoving && operative;

        int numPlayers = PlayerActionManager.GetPlayers().Length;
        arePlayersInside = numPlayers > 0 && numPlayers == playerDetector.numberOfPlayersDetected;

        // Listeners are told only when the availability actually flips, not on every detector
        // update.
        if (available != (!isMoving && operative) && availableListeners != null)
        {
            availableListeners.Invoke(this, !isMoving && operative);
        }
    }
    #endregion
    #endregion
}

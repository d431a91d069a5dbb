using UnityEngine;

/// <summary>
/// Given a start floor and an end floor, an Elevator will move between them according to some GO_UP or GO_DOWN order, rather it has been
/// pressed from the inside (controlled by player) or from the outside (controlled by AI).<br/>
/// Elevator can have multiple stops, in which case is the programmer who decides when to use one of them. <br/>
/// Using an external PlayerDetector can make the elevator go faster when controlled by player or restrict its access based on described zone.
/// </summary>
public class Elevator : MonoBehaviour
{
    #region Delegates
    /// <summary>
    /// The bool carries the moving flag for move listeners and the "available" state (not moving
    /// and operative) for availability listeners.
    /// </summary>
    public delegate void ElevatorEvent(Elevator elevator, bool moving);
    #endregion

    #region Fields
    public float speed = 3f;
    public float secondsStopped = 4f;
    public bool controlledByPlayer;
    [SerializeField]
    protected Vector3 nextStopPosition;
    [SerializeField]
    protected Vector3 firstFloorPosition;
    [SerializeField]
    protected float floorHeight;
    protected bool mIsMoving;
    [SerializeField]
    protected int mCurrentFloor;
    [SerializeField]
    protected int[] stopsIndices = new int[0];

    /// <summary>
    /// Floor the elevator is heading to.
    /// </summary>
    protected int nextFloor;

    /// <summary>
    /// Move listeners are notified when the elevator's move flag has changed
    /// </summary>
    public ElevatorEvent moveListeners;
    /// <summary>
    /// Availability listeners are notified when the elevator's move flag changes or a timeout is expired, meaning it can control its movements again.
    /// </summary>
    public ElevatorEvent availableListeners;
    /// <summary>
    /// Notified when the level starts and the elevator has been placed at its current floor.
    /// </summary>
    public ElevatorEvent initializedListeners;

    /// <summary>
    /// Direction the elevator follows when going to its next stop.
    /// </summary>
    protected bool shouldGoUp = true;
    /// <summary>
    /// Indicates that this elevator is currently operative and can be triggered by the player. Useful when elevators may or may not work depending on some external condition.
    /// </summary>
    protected bool mOperative = true;
    /// <summary>
    /// Zero or negative means no pending idle timeout; Update only acts when it is positive and
    /// Time.time has passed it.
    /// </summary>
    protected float nextTimeToMove;
    #endregion

    #region Properties
    /// <summary>
    /// Is this elevator currently moving towards a stop?
    /// </summary>
    public virtual bool isMoving { get { return mIsMoving; } protected set { if (mIsMoving != value) { mIsMoving = value; if (!mIsMoving)
            {
                // Stopping only arms the idle timer; availability listeners hear of the stop once
                // that timer expires in Update.
                nextTimeToMove = Time.time + secondsStopped;
            } else if (availableListeners != null)
            {
                // Here isMoving is already true, so listeners always receive false, marking the
                // elevator unavailable while it travels.
                availableListeners.Invoke(this, !isMoving && operative);
            }
            if (moveListeners != null)
            {
                moveListeners.Invoke(this, mIsMoving);
            }
        } } }

    /// <summary>
    /// Last floor where the elevator stopped. Upon ConfigureElevator we can set its initial floor.
    /// </summary>
    public int currentFloor { get { return mCurrentFloor; } protected set { mCurrentFloor = value; } }
    /// <summary>
    /// Indicates that this elevator is currently operative and can be triggered by the player. Useful when elevators may or may not work depending on some external condition.<br/>
    /// Set this value to respond to state changes immediately.
    /// </summary>
    public virtual bool operative { get { return mOperative; } protected set { mOperative = value; } }
    #endregion

    #region Methods
    #region Messages
    protected virtual void Start()
    {
        // Placed once on Start and again on level start, so ConfigureElevator calls made in
        // between still land at the right floor.
        transform.position = PositionForFloor(currentFloor);

        LevelManager levelManager = LevelManager.instance;
        if (levelManager != null)
        {
            if (levelManager.started)
            {
                OnLevelStarted();
            }
            else
            {
                // Deferred until the level starts so initializedListeners fire only once stops and
                // floor are final.
                levelManager.startListeners += OnLevelStarted;
            }
        }
    }

    protected virtual void OnDestroy()
    {
        if (LevelManager.instanceAvailable)
        {
            LevelManager levelManager = LevelManager.instance;
            levelManager.startListeners -= OnLevelStarted;
        }
    }

    protected void OnLevelStarted()
    {
        transform.position = PositionForFloor(currentFloor);
        if (initializedListeners != null)
        {
            initializedListeners.Invoke(this, false);
        }
    }

    private void Update()
    {
        if (isMoving)
        {
            transform.position = Vector3.MoveTowards(transform.position, nextStopPosition, speed * InGameTime.deltaTime);
            // Snaps within 0.05 units so float drift in MoveTowards cannot leave the elevator
            // hovering just short of the stop.
            if (Vector3.Distance(transform.position, nextStopPosition) < 0.05f)
            {
                // The floor is updated before OnStopReached so listeners reading currentFloor
                // already see the arrival floor.
                currentFloor = nextFloor;
                transform.position = nextStopPosition;
                OnStopReached();
            }

        }
        else if (Time.time > nextTimeToMove && nextTimeToMove > 0f)
        {
            // Disarming first makes the timeout fire once; GoToNextStop below may move again and
            // rearm it on the next stop.
            nextTimeToMove = -1f;
            if (availableListeners != null)
            {
                // we have to use (!isMoving && operative) instead of (!isMoving) because it can be invoked from Update BEFORE OnStopReached() is called
                availableListeners.Invoke(this, !isMoving && operative);
            }
            if (!controlledByPlayer)
            // if a lift is controlled by a player, we don't move it after time has elapsed
            {
                GoToNextStop();
            }
        }
    }
    #endregion

    /// <summary>
    /// This method is called from Update when an elevator, whose isMoving is true, reaches its stop.
    /// </summary>
    protected virtual void OnStopReached()
    {
        isMoving = false;
    }

    #region Steering methods
    /// <summary>
    /// Checks if an elevator has a stop at the specified floor.
    /// </summary>
    /// <param name="floor">Floor to check against</param>
    /// <returns>True if there is a stop, false otherwise</returns>
    public bool CanGoToFloor(int floor)
    {
        for (int i = 0; i < stopsIndices.Length; i++)
        {
            if (stopsIndices[i] == floor)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Checks if an elevator can go up or down from its current floor, using the existing stop list as a criteria.
    /// </summary>
    /// <param name="up">Is the request going up?</param>
    /// <returns>
    /// False if the elevator is at the last stop in the requested direction, true otherwise.
    /// </returns>
    public bool CanGoToFloorRelative(bool up)
    {
        // If currentFloor is not in the list, the index ends at Length, which counts as neither
        // end, so both directions report true.
        int indexInsideList = 0;
        for (; indexInsideList < stopsIndices.Length; indexInsideList++)
        {
            if (stopsIndices[indexInsideList] == currentFloor)
            {
                break;
            }
        }
        if (!up && indexInsideList == 0)
        {
            return false;
        }
        if (up && indexInsideList == stopsIndices.Length - 1)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Moves the elevator towards a given floor's stop.
    /// </summary>
    /// <param name="floor">Floor which has an associated stop.</param>
    public void GoToFloor(int floor)
    {
        if (!CanGoToFloor(floor))
        {
            return;
        }
        // No move happens, but the move listeners still get the current flag so doors and switches
        // refresh their state.
        if (currentFloor == floor)
        {
            // if the elevator is already at the requested stop, we still want to make its operative state change (via listeners)
            if (moveListeners != null)
            {
                moveListeners.Invoke(this, isMoving);
            }
            return;
        }
        nextFloor = floor;
        nextStopPosition = PositionForFloor(floor);
        isMoving = true;
    }

    /// <summary>
    /// This method tries to move the elevator between the current floor and the next/previous floor.<br/>
    /// If the elevator is at the last stop in that direction, it reverses unless it is controlled by player.
    /// </summary>
    /// <param name="goUp">Move up or down</param>
    public void GoToNextFloor(bool goUp)
    {
        shouldGoUp = goUp;
        GoToNextStop();
    }        
    #endregion

    #region Configuration
    /// <summary>
    /// Configure the elevator's movement params.
    /// </summary>
    /// <param name="firstFloorPosition_">3d position of the first stop; the other floors are placed floorHeight_ apart from it.</param>
    /// <param name="floorHeight_">Distance between floors in world units.</param>
    /// <param name="stops">Floors where the elevator will stop, in ascending order. The first one is the start floor.</param>
    public void ConfigureElevator(Vector3 firstFloorPosition_, float floorHeight_, int[] stops)
    {
        // An empty stop list is ignored and the previous configuration is kept.
        if (stops.Length == 0)
        {
            return;
        }
        firstFloorPosition = firstFloorPosition_;
        transform.position = firstFloorPosition;
        currentFloor = stops[0];
        if (stops.Length > 1)
        {
            nextFloor = stops[1];
        }
        floorHeight = floorHeight_;
        // Arms the first idle timeout so a non-player elevator starts cycling secondsStopped after
        // configuration.
        nextTimeToMove = Time.time + secondsStopped;
        stopsIndices = new int[stops.Length];
        System.Array.Copy(stops, stopsIndices, stops.Length);
    }
    #endregion

    #region Movements
    /// <summary>
    /// Request the elevator to go to the immediatly next stop. Used after the elevator timeout is over and by GoToNextFloor.
    /// </summary>
    protected virtual void GoToNextStop()
    {
        // With fewer than two stops there is nowhere to go; this also keeps the index lookups
        // below within range.
        if (stopsIndices.Length < 2)
        {
            return;
        }

        // let's find the index in the stopIndices array of the current floor
        int indexInsideList = 0;
        for (; indexInsideList < stopsIndices.Length; indexInsideList++)
        {
            if (currentFloor == stopsIndices[indexInsideList])
            {
                break;
            }
        }


        if (shouldGoUp)
        {
            // elevator is at the last floor, going up
            if (indexInsideList == (stopsIndices.Length - 1))
            {
                // A player-driven elevator stays at the end stop instead of bouncing back; setting
                // isMoving false here has no effect if it is already stopped.
                if (controlledByPlayer)
                {
                    isMoving = false;
                    return;
                }
                // At an end stop an automatic elevator reverses, e.g. stops {0,2,5} at floor 5
                // going up heads to floor 2 and then keeps going down.
                shouldGoUp = false;
                nextFloor = stopsIndices[indexInsideList - 1];
            }
            else
            {
                nextFloor = stopsIndices[indexInsideList + 1];
            }
        }
        else
        {
            // elevator is at the bottom floor, going down
            if (indexInsideList == 0)
            {
                if (controlledByPlayer)
                {
                    isMoving = false;
                    return;
                }
                shouldGoUp = true;
                nextFloor = stopsIndices[indexInsideList + 1];
            }
            else
            {
                {
                    nextFloor = stopsIndices[indexInsideList - 1];
                }
            }
        }
        nextStopPosition = PositionForFloor(nextFloor);
        isMoving = true;
    }

    /// <summary>
    /// Calculates the stop position for a given floor
    /// </summary>
    /// <param name="floor">Floor to translate to a world position</param>
    /// <returns>Stop position in world coordinates</returns>
    protected virtual Vector3 PositionForFloor(int floor)
    {
        if (stopsIndices != null && stopsIndices.Length > 0)
        {
            // Floors are counted from the first stop, e.g. stops {2,4}, floorHeight 3, floor 4
            // gives firstFloorPosition + 6 up.
            return firstFloorPosition + Vector3.up * floorHeight * (floor - stopsIndices[0]);
        }
        return firstFloorPosition;
    }
    #endregion

    /// <summary>
    /// Resets the stopped time so the elevator doesn't move before the whole idle time has passed again.
    /// Useful when setting an elevator to be controlled by player and the current idle counter would make it move.
    /// </summary>
    public void ResetTimeout()
    {
        nextTimeToMove = Time.time + secondsStopped;
    }

    /// <summary>
    /// Stops the elevator on the fly. OnStopReached will be triggered notifying default listeners.
    /// </summary>
    public void ForceStop()
    {
        // Sets isMoving false without touching currentFloor, so a stop mid-travel keeps reporting
        // the last floor reached.
        OnStopReached();
    }
    #endregion
}

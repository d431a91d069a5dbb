using UnityEngine;

/// <summary>
/// Hospital elevators are characterized by having multiple stops, that change in the perspective of the moving player vs. an AI agent.<br/>
/// For this reason, an external detector can be set, from which parameters can also be set.
/// </summary>
public class HospitalElevator : Elevator
{
    #region Fields
    [Tooltip("If a PlayerDetector is specified, the elevator is managed by the players when they are inside")]
    [SerializeField]
    protected PlayerDetector detector;
    /// <summary>
    /// Kept so the idle time can return to its authored value when players leave.
    /// </summary>
    protected float initialsecondsStopped;
    [SerializeField]
    protected bool controlsStatusChangesWithPlayers = true;
    [SerializeField]
    [Tooltip("The tme at each stop should be changed to allow for more agility when the player controls the elevator")]
    protected float secondsStoppedWhenControlled = 0.25f;
    #endregion
    
    #region Methods
    #region Messages
    protected override void Start()
    {
        initialsecondsStopped = secondsStopped;
        if (detector != null)
        {
            detector.listeners += OnPlayerDetected;
            if (controlsStatusChangesWithPlayers)
            {
                controlledByPlayer = detector.PlayersInside();
            }
            UpdateStoppedTime();
        }
        base.Start();
    }

    protected override void OnDestroy()
    {
        if (detector != null)
        {
            detector.listeners -= OnPlayerDetected;
        }
        base.OnDestroy();
    }
    #endregion

    #region Player detection
    private void OnPlayerDetected(PlayerDetector detector)
    {
        if (controlsStatusChangesWithPlayers)
        {
            controlledByPlayer = detector.PlayersInside();
        }
        UpdateStoppedTime();
    }
    #endregion

    protected void UpdateStoppedTime()
    {
        float prevTime = initialsecondsStopped;
        float currTime = secondsStopped;
        if (controlledByPlayer)
        {
            // prevTime ends up as the new duration and currTime the old one, so nextTimeToMove
            // moves by new minus old; going from 4 to 0.25 seconds brings the pending move 3.75
            // seconds earlier.
            prevTime = secondsStoppedWhenControlled;
            secondsStopped = secondsStoppedWhenControlled;
        }
        else
        {
            secondsStopped = initialsecondsStopped;
        }
        // With no pending timeout, a fresh one is armed using the new duration.
        if (nextTimeToMove < 0f)
        {
            nextTimeToMove = Time.time + secondsStopped;
        }
        else
        {
            // make sure we consider the change of time and keep coherent with the percentage elapsed
            nextTimeToMove += prevTime - currTime;
        }
    }
    #endregion
}

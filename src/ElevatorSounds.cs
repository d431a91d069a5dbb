/*
 * Plays a looped movement sound following an elevator's move notifications: starting to move
 * restarts the event with TR_Generic at 0, and stopping sets it to 1. Start subscribes and fetches
 * the parameter only when an elevator is assigned.
 */
using UnityEngine;

/// <summary>
/// Controls the sound of an elevator according to its state
/// </summary>
public class ElevatorSounds : MonoBehaviour
{
    #region Fields
    [Tooltip("Elevator to play the sounds according to its current state")]
    [SerializeField]
    protected Elevator elevator;

    [Tooltip("Sounds moving. Looped till the elevator stops (via TR_Generic parameter)")]
    [SerializeField]
    protected GARNOVO.FMODExtensions.FMODEventWrapper moveEvent;
    private GARNOVO.FMODExtensions.FMODParameterWrapper moveParameter;
    #endregion

    #region Methods
    #region Messages
    private void Start()
    {
        if (elevator != null)
        {
            elevator.moveListeners += OnElevatorMoved;
            moveEvent.Initialize(transform);
            moveParameter = moveEvent.GetParameter("TR_Generic");
        }
    }

    private void OnDestroy()
    {
        if (elevator != null)
        {
            elevator.moveListeners -= OnElevatorMoved;
        }
        if (moveEvent != null)
        {
            moveEvent.Stop();
        }
    }

    /// <summary>
    /// Keeps the sound at this object's position every frame, whether or not an elevator is
    /// assigned.
    /// </summary>
    private void Update()
    {
        moveEvent.UpdatePosition();
    }
    #endregion

    #region Delegates
    /// <summary>
    /// Called only after Start has subscribed, so moveParameter is set by then.
    /// </summary>
    protected void OnElevatorMoved(Elevator elevator, bool moving)
    {
        if (moving)
        {
            moveEvent.Start(false);
            moveParameter.SetValue(0);
        }
        else
        {
            moveParameter.SetValue(1);
        }
    }
    #endregion
    #endregion
}

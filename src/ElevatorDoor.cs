/*
 * Opens and closes this door from the linked elevator's move notifications, comparing the
 * elevator's last stopped floor with this door's floor.
 */
using UnityEngine;

/// <summary>
/// Elevator door is a specialized door that will automatically open when the elevator is stopped at a floor, or close when the mechanism starts.
/// </summary>
public class ElevatorDoor : Door
{
    #region Fields
    [SerializeField]
    protected Elevator mElevator;
    [SerializeField]
    public int floor;
    public bool openOnMovement;
    #endregion

    #region Properties
    /// <summary>
    /// Elevator in charge of driving the actions of this door
    /// </summary>
    public Elevator elevator
    {
        get { return mElevator; }
        set
        {
            if (mElevator == value)
            {
                return;
            }

            if (mElevator != null)
            {
                mElevator.moveListeners -= OnElevatorMoved;
            }

            mElevator = value;
            if (mElevator != null)
            {
                mElevator.moveListeners += OnElevatorMoved;
            }
        }
    }
    #endregion

    #region Methods
    #region Messages
    /// <summary>
    /// The setter returns early on an unchanged value, so clearing and reassigning the serialized
    /// elevator is what subscribes to its move listeners.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        Elevator tempElevator = elevator;
        elevator = null;
        elevator = tempElevator;
    }
    #endregion

    protected void OnElevatorMoved(Elevator elevator, bool startedMoving)
    {
        // In this mode the door opens as soon as the elevator moves, and when it stops the door
        // stays open only at its own floor.
        if (openOnMovement)
        {
            if (startedMoving)
            {
                OpenDoor();
            }
            else
            {
                if (elevator.currentFloor == floor)
                {
                    OpenDoor();
                }
                else
                {
                    CloseDoor();
                }
            }
        }
        else
        {
            if (startedMoving)
            {
                // currentFloor is still the departure floor when movement starts.
                bool elevatorAtPreferredFloor = (elevator.currentFloor == floor);
                if (elevatorAtPreferredFloor && closeDetector != null)
                {
                    closeDetector.GetCurrentTargets();
                    if (closeDetector.targetsDetected > 0)
                    {
                        // ForceStop sends a stop notification that reaches this handler with the
                        // elevator at this floor, which reopens the door instead of closing it.
                        elevator.ForceStop();
                        return;
                    }
                }
                CloseDoor();
            }
            else if (elevator.currentFloor == floor)
            {
                OpenDoor();
            }
        }
    }
    #endregion
}

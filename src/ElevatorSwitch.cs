using UnityEngine;

/// <summary>
/// Elevator switch interacts with the elevator to issue commands through player interaction (commands are only loaded when player uses them).
/// When not linked to an Elevator, behaves as just another PlayerInteractable (but cannot Operate()).
/// </summary>
public class ElevatorSwitch : MonoBehaviour, IPlayerInteractable
{
    #region Fields
    [SerializeField]
    protected GARNOVO.FMODExtensions.FMODEventWrapper interactionEvent;
    [SerializeField]
    protected GARNOVO.FMODExtensions.FMODEventWrapper cannotInteractEvent;
    [SerializeField]
    protected Elevator mElevator;
    [SerializeField]
    public int floor;
    public bool canCycle;

    public Animator animator;
    public bool goToCurrentFloor = true;
    [SerializeField]
    protected bool goUp = true;
    protected bool mReady = true;
    protected bool mOrderAvailable = true;
    #endregion

    #region Properties
    /// <summary>
    /// Link to the elevator. Can be changed on the fly.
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
                mElevator.availableListeners -= OnElevatorAvailable;
            }

            mElevator = value;
            if (mElevator != null)
            {
                mElevator.availableListeners += OnElevatorAvailable;
            }
        }
    }

    /// <summary>
    /// Is the switch external state ready to accept a new order? This is hooked up to the elevator and its animator. Consider this changes are not instantaneous
    /// but deferred to the next frame.
    /// </summary>
    public bool ready
    {
        get { return mReady; }
        protected set
        {
            mReady = value;
            if (animator != null)
            {
                // The switch shows as moving whenever it is not ready to accept orders.
                animator.SetBool(HashedParameters.B_MOVING, !ready);
            }
        }
    }

    /// <summary>
    /// Is this switch able of processing an order? Is it compatible with the actual elevator's stops? Remember that even when this value is true, orders might
    /// be discarded if the switch is NOT ready.
    /// </summary>
    public bool orderAvailable
    {
        get { return mOrderAvailable; }
        protected set
        {
            if (mOrderAvailable == value)
            {
                return;
            }
            mOrderAvailable = value;
            if (animator != null)
            {
                animator.SetBool(HashedParameters.B_OPERATIVE, orderAvailable);
            }
        }
    }
    #endregion

    #region Methods
    #region Messages
    private void Start()
    {
        interactionEvent.Initialize(transform);
        cannotInteractEvent.Initialize(transform);

        // this hooks up the elevator to us
        Elevator tempElevator = elevator;
        // Clearing first forces the setter to subscribe even though the serialized field already
        // holds the same elevator.
        elevator = null;
        elevator = tempElevator;

        if (goToCurrentFloor && elevator != null)
        {
            orderAvailable = elevator.CanGoToFloor(floor);
            if (!orderAvailable)
            {
                // Stops may be configured after Start, so the check is retried when the elevator
                // reports initialization.
                elevator.initializedListeners += OnElevatorInitialized;
            }
        }
    }

    private void OnDestroy()
    {
        if (elevator != null)
        {
            elevator.initializedListeners -= OnElevatorInitialized;
        }
    }
    #endregion

    #region Delegates
    protected void OnElevatorInitialized(Elevator elevator, bool dummy)
    {
        if (goToCurrentFloor && elevator != null)
        {
            orderAvailable = elevator.CanGoToFloor(floor);
        }
    }

    protected void OnElevatorAvailable(Elevator elevator, bool available)
    {
        if (available)
        {
            ready = true;
            if (!goToCurrentFloor)
            {
                orderAvailable = elevator.CanGoToFloorRelative(goUp);
                if (!orderAvailable && canCycle)
                {
                    // Cycling switches flip direction at an end stop so the next press heads the
                    // other way.
                    goUp = !goUp;
                    orderAvailable = elevator.CanGoToFloorRelative(goUp);
                }
            }
        }
        else
        {
            ready = false;
        }
    }
    #endregion

    #region Inputs
    /// <summary>
    /// Request the elevator to go to the floor stated by this switch
    /// </summary>
    public void Operate()
    {
        if (!CanOperate())
        {
            // Failed presses still play feedback so the player hears the refusal.
            cannotInteractEvent.Start(false);
            return;
        }
        interactionEvent.Start(false);
        if (goToCurrentFloor)
        {
            elevator.GoToFloor(floor);
        }
        else
        {
            elevator.GoToNextFloor(goUp);
        }
    }

    /// <summary>
    /// Checks if this switch is ready, operationals and the elevator powered. Consider this changes are not instantaneous
    /// but deferred to the next frame.
    /// </summary>
    /// <returns>True if a call for Operate() would be completed, false otherwise (ie: when elevator is moving, not operational whatever).</returns>
    public bool CanOperate()
    {
        if (elevator == null || !ready || !orderAvailable || !elevator.operative)
        {
            return false;
        }
        return true;
    }
    #endregion

    #region Player interface
    public bool UseByPlayer(PlayerActionManager player)
    {
        // Operate is called either way so the refusal sound plays; the result reports whether the
        // order was accepted.
        bool performed = CanOperate();
        Operate();
        return performed;
    }
    #endregion
    #endregion
}

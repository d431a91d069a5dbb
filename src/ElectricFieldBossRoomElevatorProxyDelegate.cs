/*
 * Controls the boss room's industrial elevator. It is locked when the proxy's prefab is
 * instantiated and unlocked when the detector sees all players. It is locked again on every move
 * report. Once the elevator first reports it has stopped, player detection is no longer listened
 * to, so it stays locked from then on.
 */
using UnityEngine;

public class ElectricFieldBossRoomElevatorProxyDelegate : ElevatorIndustrialProxy
{
    protected ElevatorIndustrial elevatorIndustrial;

    [Tooltip("Called when the elevator is operated")]
    protected Door doorToLock;

    [Tooltip("Used to know if both players are in the elevator")]
    [SerializeField]
    protected PlayerDetector elevatorPlayerDetector;

    void Awake ()
    {
        if (elevatorPlayerDetector != null)
            elevatorPlayerDetector.listeners += OnPlayersDetected;
    }

    void OnDestroy ()
    {
        if (elevator != null)
            elevator.moveListeners -= OnElevatorMoved;

        if (elevatorPlayerDetector != null)
            elevatorPlayerDetector.listeners -= OnPlayersDetected;
    }

    public void Lock ()
    {
        if (elevatorIndustrial == null)
            return;
        elevatorIndustrial.Lock();
    }

    public void Unlock ()
    {
        if (elevatorIndustrial == null)
            return;
        elevatorIndustrial.Unlock();
    }

    private void OnElevatorMoved (Elevator elevator, bool moving)
    {
        if (!moving && elevatorPlayerDetector != null)
            elevatorPlayerDetector.listeners -= OnPlayersDetected;

        if (elevatorIndustrial == null)
            return;

        elevatorIndustrial.Lock();
    }

    private void OnPlayersDetected (PlayerDetector detector)
    {
        // With all players aboard, the elevator is freed and the instantiated door is shut and
        // kept from opening.
        if (detector.allPlayersDetected)
        {
            if (elevatorIndustrial != null)
                elevatorIndustrial.Unlock();
            if (doorToLock != null)
            {
                doorToLock.CloseDoor();
                doorToLock.canBeOpened = false;
            }
        }
        else if (elevatorIndustrial != null)
            elevatorIndustrial.Lock();
    }

    public override void OnPrefabInstantiated (GameObject proxyObject, GameObject gameObject_)
    {
        base.OnPrefabInstantiated(proxyObject, gameObject_);

        // Null when the elevator is not an ElevatorIndustrial, which makes Lock and Unlock do
        // nothing.
        elevatorIndustrial = elevator as ElevatorIndustrial;

        // Lock until the boss is gone
        Lock();

        if (elevator != null)
            elevator.moveListeners += OnElevatorMoved;

        Door door = gameObject_.GetComponent<Door>();
        if (door != null)
        {
            doorToLock = door;
            // Opened now; OnPlayersDetected closes it later.
            door.OpenDoor();
        }
    }
}

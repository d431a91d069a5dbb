using UnityEngine;

/// <summary>
/// This proxy configures an elevator's floor and doors without calling AddComponent in runtime.
/// </summary>
public class ElevatorDoorProxyDelegate : DoorProxyDelegate
{
	[SerializeField]
	protected Elevator elevator;
	protected ElevatorDoor elevatorDoor;
	/// <summary>
	/// If not negative, this sets the actual floor for the door
	/// </summary>
	[Tooltip("If not negative, this sets the actual floor for the door")]
	[SerializeField]
	protected int floor = -1;

    /// <summary>
    /// Fields set in the inspector take priority; the instantiated object's components only fill
    /// references that are still unset.
    /// </summary>
    public override void OnPrefabInstantiated(GameObject proxyObject, GameObject gameObject_)
	{
		base.OnPrefabInstantiated(proxyObject, gameObject_);

		if(elevator == null)
		{
			elevator = gameObject_.GetComponent<Elevator>();
		}
		if(elevatorDoor == null)
		{
			elevatorDoor = gameObject_.GetComponent<ElevatorDoor>();
		}		
		SetupDoor();
	}

	protected void SetupDoor()
	{
		// Both references are needed, so the door is left as the prefab built it when either one
		// is missing.
		if(elevatorDoor == null || elevator == null)
		{
			return;
		}
		// A negative floor keeps the floor already stored on the door.
		if(floor >= 0)
		{
			elevatorDoor.floor = floor;
		}
		elevatorDoor.elevator = elevator;
	}
}

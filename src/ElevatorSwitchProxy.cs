/*
 * Copies the serialized floor, cycling and go-to-current-floor settings onto the switch found on
 * an instantiated prefab. It also points that switch at the elevator given in the inspector or
 * found on the same object.
 */
using UnityEngine;
using GARNOVO;

/// <summary>
/// This proxy configures an elevator's floor and doors without calling AddComponent in runtime.
/// </summary>
public class ElevatorSwitchProxy : MonoBehaviour, NestedPrefabProxyInterface
{
	[SerializeField]
	protected int floor;
	[SerializeField]
	protected bool canCycle;
	[SerializeField]
	protected Elevator elevator;
	protected ElevatorSwitch elevatorSwitch;
	[SerializeField]
	protected bool goToCurrentFloor = true;
   
	public void OnPrefabInstantiated(GameObject proxyObject, GameObject gameObject)
	{
		if(elevatorSwitch == null)
		{
			elevatorSwitch = gameObject.GetComponent<ElevatorSwitch>();
		}
		if(elevator == null)
		{
			elevator = gameObject.GetComponent<Elevator>();
		}		
		if(elevatorSwitch == null)
		{
			return;
		}	
		
		elevatorSwitch.floor = floor;
		elevatorSwitch.canCycle = canCycle;
		elevatorSwitch.goToCurrentFloor = goToCurrentFloor;
		// The switch's elevator is replaced only when one is found.
		if(elevator != null)
		{
			elevatorSwitch.elevator = elevator;
		}
	}
}

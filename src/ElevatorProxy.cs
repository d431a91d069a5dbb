/*
 * Collects elevator switches and the elevator from the prefab instances it is told about. It
 * applies non-negative speed and stop-time overrides, then links every collected switch to the
 * elevator, in whatever order those objects arrive.
 */
using UnityEngine;
using System.Collections.Generic;
using GARNOVO;

/// <summary>
/// This proxy configures an elevator's floor and doors without calling AddComponent in runtime.
/// </summary>
public class ElevatorProxy : MonoBehaviour, NestedPrefabProxyInterface
{
	protected Elevator elevator;
	/// <summary>
	/// A negative value, such as the default -1, keeps the elevator's own speed; secondsStopped
	/// follows the same rule.
	/// </summary>
	[SerializeField]
	protected float speed = -1;
	[SerializeField]
	protected float secondsStopped = -1;
	/// <summary>
	/// Switchs configured
	/// </summary>	
	[Tooltip("Switchs configured")]
	[SerializeField]
	protected List<ElevatorSwitch> switchs = new List<ElevatorSwitch>();

	public virtual void OnPrefabInstantiated(GameObject proxyObject, GameObject gameObject)
	{
		ElevatorSwitch elevatorSwitch = gameObject.GetComponent<ElevatorSwitch>();
		if(elevatorSwitch != null && !switchs.Contains(elevatorSwitch))
		{
			switchs.Add(elevatorSwitch);
			// If the elevator is not known yet, ConfigureSwitchs does nothing, and the later call
			// below links the switch.
			ConfigureSwitchs();
		}
		
		if(elevator == null)
		{
			elevator = gameObject.GetComponent<Elevator>();
		}
		if(elevator == null)
		{
			return;
		}
		if(speed >= 0)
		{
			elevator.speed = speed;
		}
		if(secondsStopped >= 0)
		{
			elevator.secondsStopped = secondsStopped;
		}
		ConfigureSwitchs();
	}	

	protected void ConfigureSwitchs()
	{
		if(elevator == null)
		{
			return;
		}

		for(int i = 0; i < switchs.Count; ++ i)
		{
			ElevatorSwitch elevatorSwitch = switchs[i];
			if(elevatorSwitch == null)
			{
				continue;
			}
			elevatorSwitch.elevator = elevator;
		}
	}	
}

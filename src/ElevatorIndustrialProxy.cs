using UnityEngine;

/// <summary>
/// This proxy configures an elevator's floor and doors without calling AddComponent in runtime.
/// </summary>
public class ElevatorIndustrialProxy : ElevatorProxy
{
	/// <summary>
	/// Should remove the player detector even if the prefab has one?
	/// </summary>
	[Tooltip("Should remove the player detector even if the prefab has one?")]
	[SerializeField]
	protected bool removePlayerDetector;

	[SerializeField]
	protected Transform[] stops = new Transform[0];

    public override void OnPrefabInstantiated(GameObject proxyObject, GameObject gameObject_)
	{		
		// The base call resolves the elevator and its switches before this subclass reads the
		// elevator.
		base.OnPrefabInstantiated(proxyObject, gameObject_);

		// Only an ElevatorIndustrial takes stops; any other elevator keeps its base setup.
		ElevatorIndustrial elevatorIndustrial = elevator as ElevatorIndustrial;

		if(elevatorIndustrial == null)
		{
			return;
		}
		elevatorIndustrial.stops = stops;
		// The elevator starts at the first stop, so stops needs at least one entry here.
		elevatorIndustrial.transform.position = stops[0].position;
		
		if(removePlayerDetector)
		{
			PlayerDetector playerDetector = elevatorIndustrial.playerDetector;
			if(playerDetector != null)
			{
				// Destroying the component is not enough, the elevator's reference is cleared as
				// well.
				Destroy(playerDetector);
				elevatorIndustrial.playerDetector = null;
			}
		}
	}
}

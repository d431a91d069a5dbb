/*
 * When a nested prefab is instantiated, takes the TroopSpawner from the new instance and gives a
 * RoomTroopSpawner its room. It then hands the spawner to the ITroopSpawnerSubscriber on each
 * listed component's GameObject and, in play mode, removes itself.
 */
using UnityEngine;

using GARNOVO;

public class TroopSpawnerProxyDelegate:MonoBehaviour
,NestedPrefabProxyInterface
{
	[Tooltip("The ITroopGeneratorSubscriber will be fetched from every subscriber")]
	[SerializeField]
	protected Component[] subscribers = new Component[0];

	[Tooltip("Used for RoomTroopSpawners")]
	[SerializeField]
	protected Room room = null;

	public void OnPrefabInstantiated(GameObject proxyObject, GameObject gameObject)
	{
		Notify(gameObject.GetComponent<TroopSpawner>());

		if(Application.isPlaying)
		{
			Destroy(this);
		}
	}

	protected void Notify(TroopSpawner troopSpawner)
	{
		if(troopSpawner==null) { return; }

		var roomTroopSpawner = troopSpawner as RoomTroopSpawner;
		if(roomTroopSpawner != null)
		{
			roomTroopSpawner.SetRoom(room);
		}

		for(int i=0; i<subscribers.Length; ++i)
		{
			var component = subscribers[i];
			if(component==null) { continue; }

			// Empty slots are skipped, as are components whose GameObject has no subscriber.
			var troopGeneratorSubscriber = component.GetComponent<ITroopSpawnerSubscriber>();
			if(troopGeneratorSubscriber==null) { continue; }

			troopGeneratorSubscriber.AssignTroopSpawner(troopSpawner);
		}
	}
}

/*
 * When a door prefab is instantiated, switches the door to this proxy's area detector and destroys
 * its own open detector unless they are the same.
 */
using UnityEngine;

public class DoorProxyDelegate : MonoBehaviour, GARNOVO.NestedPrefabProxyInterface {
	[SerializeField] protected TargetsAreaDetector areaDetector;
	
	public virtual void OnPrefabInstantiated(GameObject proxyObject, GameObject gameObject) {
		var door = gameObject.GetComponent<Door>();
		
		if (door == null) {
			return;
		}
		
		if (door.openDetector != null && door.openDetector != areaDetector) {
			Destroy(door.openDetector);
		}
		
		door.UpdateOpenDetector(areaDetector);
	}
}

/*
 * Fills a TopDownTurret's references from a freshly instantiated nested prefab. The weapon, range
 * detector, LookAtPosition and Animator are looked up in the new object's hierarchy, and the same
 * Animator is handed to the cell updater.
 */
using UnityEngine;
using GARNOVO;

public class TopDownTurretProxyDelegate : MonoBehaviour, NestedPrefabProxyInterface
{
	[Tooltip("TopDownTurret component, which will have its range detector and LookAtPosition selected")]
	[SerializeField]
	protected TopDownTurret turret;

	[Tooltip("Updates its Animator")]
	[SerializeField]
	protected TopDownCellUpdater cellUpdater;

	public TopDownTurretProxyDelegate()
	{
	}

	public void OnPrefabInstantiated(GameObject proxyObject, GameObject gameObject)
	{
		if(turret == null) {
			return;
		}

		// GetComponentInChildren also checks gameObject itself, and it returns null when nothing
		// matches, so these lines overwrite any reference set earlier.
		turret.weapon = gameObject.GetComponentInChildren<Weapon>();
		turret.rangeDetector = gameObject.GetComponentInChildren<TargetsRangeDetector>();
		turret.lookAtPosition = gameObject.GetComponentInChildren<LookAtPosition>();
		turret.animator = gameObject.GetComponentInChildren<Animator>();

		if(cellUpdater != null) {
			// Shares the turret's Animator, so both drive the same instance.
			cellUpdater.animator = turret.animator;
		}
	}
}

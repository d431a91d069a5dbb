using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Track the roots of the objects inside the trigger during the frame
/// </summary>
public class MovementTrigger : MonoBehaviour 
{
	public List<Transform> targets = new List<Transform>();

	/// <summary>
	/// Colliders on this object's own root are skipped. The list holds roots only for the current
	/// frame and is cleared in LateUpdate.
	/// </summary>
	void OnTriggerEnter(Collider other)
	{
		if (other.transform.root == transform.root) {
			return;
		}

		targets.Add (other.transform.root);
	}

	void OnTriggerStay(Collider other)
	{
		if (other.transform.root == transform.root) {
			return;
		}

		// OnTriggerStay fills the list again each frame after it is cleared, and avoids
		// duplicates.
		if (!targets.Contains (other.transform.root)) {
			targets.Add (other.transform.root);
		}
	}

	void LateUpdate()
	{
		targets.Clear ();
	}

	void OnDisable()
	{
		targets.Clear ();
	}
}

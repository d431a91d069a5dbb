/*
 * Switches an entity between inside and outside states when one of the assigned entrances reports
 * it crossing. Start gathers every collider under parentCollidersToIgnore and subscribes to each
 * entrance. OnEntranceEvent then toggles collisions between those colliders and the entity's
 * colliders, toggles the outside-only objects, and moves the entity's root to an inside or outside
 * depth.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Indicate an entrance we should take into account
/// </summary>
public class FilterOutsideCollisions : MonoBehaviour
{
	public float insideZDepth = 0f;
	public PhysicalEntrance[] entrances = new PhysicalEntrance[0];
	public GameObject[] parentCollidersToIgnore = new GameObject[0];
	public GameObject[] objectsToActivateOutside = new GameObject[0];
	public float outsideZDepth = -1f;	// Fake depth to push outside entities always back
	protected Collider2D[] collidersToIgnore = new Collider2D[0];

	void Start()
	{
		List<Collider2D> collidersFromParents = new List<Collider2D> ();
		for (int i = 0; i < parentCollidersToIgnore.Length; ++i) {
			collidersFromParents.AddRange (parentCollidersToIgnore [i].GetComponentsInChildren<Collider2D> ());
		}
		collidersToIgnore = collidersFromParents.ToArray ();

		for (int i = 0; i < entrances.Length; ++i) {
			entrances [i].listeners += OnEntranceEvent;
		}
	}

	void OnDestroy()
	{
		for (int i = 0; i < entrances.Length; ++i) {
			entrances [i].listeners -= OnEntranceEvent;
		}
	}

	protected void OnEntranceEvent(PhysicalEntrance entrance, Transform otherRoot, bool entering)
	{
		Collider2D[] collidersInside = otherRoot.GetComponentsInChildren<Collider2D> ();
		for (int i = 0; i < collidersToIgnore.Length; ++i) {
			Collider2D colliderToIgnore = collidersToIgnore [i];
			for (int k = 0; k < collidersInside.Length; ++k) {
				// Entering restores collisions with the gathered colliders; leaving ignores them.
				Physics2D.IgnoreCollision (colliderToIgnore, collidersInside [k], !entering);
			}
		}

		for (int i = 0; i < objectsToActivateOutside.Length; ++i) {
			objectsToActivateOutside [i].SetActive (!entering);
		}

		Vector3 position = otherRoot.position;
		// Depth is relative to this object's z: at z 5, leaving with outsideZDepth -1 puts the
		// root at z 4.
		position.z = transform.position.z + (entering ? insideZDepth : outsideZDepth);
		otherRoot.position = position;
	}
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sort entities in order to not collide against other entities
/// </summary>
public class CollisionDepthFilter : MonoBehaviour
{
	public float farThreshold = 0.5f;
	public float closeThreshold = 0.5f;
	public Dictionary<Collider2D, Collider2D> triggersToColliders = new Dictionary<Collider2D, Collider2D>();
	protected Collider2D[] colliders = new Collider2D[0];

	void Start ()
	{
		// Each collider gets a slightly larger trigger copy as a child, so depth can be checked
		// before the solid shapes touch.
		colliders = GetComponentsInChildren<Collider2D> ();
		for (int i = 0; i < colliders.Length; ++i) {
			Collider2D collider = colliders [i];
			GameObject copyGO = new GameObject ("Trigger_"+i);
			Transform trf = copyGO.transform;
			trf.position = collider.bounds.center;
			trf.parent = collider.transform;
			Collider2D colliderCopy = copyGO.AddComponent (collider.GetType()) as Collider2D;
			PolygonCollider2D colPoly = colliderCopy as PolygonCollider2D;
			if (colPoly != null) {
				CopyPolygonCollider(collider as PolygonCollider2D, colPoly);
				trf.localPosition = Vector3.zero;
			} else {
				// Non-polygon copies are grown by scaling the transform by the bounds size, plus a
				// margin of 0.1, with the parent's scale divided out.
				Vector3 parentScale = collider.transform.lossyScale;
				Vector3 size = collider.bounds.size + new Vector3(0.1f, 0.1f, 0.1f);
				trf.localScale = new Vector3(size.x / parentScale.x, size.y / parentScale.y, size.z / parentScale.z);
			}

			colliderCopy.isTrigger = true;
			triggersToColliders.Add (colliderCopy, collider);
		}
	}

	protected void CopyPolygonCollider(PolygonCollider2D original, PolygonCollider2D copy)
	{
		Vector2[] originalPath = new Vector2[original.points.Length];
		Vector2 localCenter = (Vector2)original.transform.InverseTransformPoint(original.bounds.center) - original.offset;
		for (int i = 0; i < original.points.Length; ++i) {
			Vector2 point = original.points [i];
			// Each point is pushed 0.1 outward from the bounds center. The center is first
			// brought into the points' local space.
			originalPath [i] = point + (point - localCenter).normalized * 0.1f;
		}
		copy.SetPath (0, originalPath);
	}

	void OnTriggerEnter2D (Collider2D other)
	{
		UpdateCollision (other);
	}

	protected void UpdateCollision(Collider2D other)
	{
		float otherZ = other.transform.position.z;
		float thisZ = transform.position.z;

		// Collision stays on only when the other object's z lies within [thisZ - farThreshold,
		// thisZ + closeThreshold]; with the defaults that is ±0.5.
		bool ignoreCollision = Mathf.Clamp(otherZ, thisZ - farThreshold, thisZ + closeThreshold) != otherZ;
		// Every collider under the other root is switched, not just the one that entered.
		Collider2D[] otherColliders = other.transform.root.GetComponentsInChildren<Collider2D> ();

		for (int i = 0; i < colliders.Length; ++i) {
			Collider2D ourCollider = colliders [i];
			for (int j = 0; j < otherColliders.Length; ++j) {
				Physics2D.IgnoreCollision (ourCollider, otherColliders [j], ignoreCollision);
			}
		}
	}
}

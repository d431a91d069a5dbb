/*
 * Makes movementCollider pass through whatever colliders the range detector currently reports.
 */
using UnityEngine;

/// <summary>
/// Detect colliders inside an area to avoid collisions
/// </summary>
public class IgnoreCollisionOnArea : MonoBehaviour 
{
	public Collider2D movementCollider;
	public AreaRangeDetector rangeDetector;
	protected Collider2D[] collidersDetected = new Collider2D[0];

	void Start()
	{
		if (rangeDetector != null) {
			rangeDetector.listeners += OnEntitiesDetected;
		}
	}

	void OnDestroy()
	{
		if (rangeDetector != null) {
			rangeDetector.listeners -= OnEntitiesDetected;
		}
	}

	public void OnEntitiesDetected(AreaRangeDetector detector)
	{
		// Collisions ignored for the previous set are restored first, so a collider that left the
		// area collides again; then the new set is stored and ignored.
		for (int i = 0; i < collidersDetected.Length; ++i) {
			Physics2D.IgnoreCollision (collidersDetected [i], movementCollider, false);
		}

		collidersDetected = new Collider2D[detector.targetsDetected];
		for (int i = 0; i < detector.targetsDetected; ++i) {
			collidersDetected [i] = detector.entities [i];
			Physics2D.IgnoreCollision (collidersDetected [i], movementCollider, true);
		}
	}
}

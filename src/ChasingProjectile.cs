/*
 * A projectile that turns toward a target each frame before the base projectile update runs. It
 * falls back to its original shot direction when it has no target or chaseProbability is zero.
 * Shot records that direction and the target, and SetTarget stores an aim offset to the target's
 * collider center.
 */
using UnityEngine;

public class ChasingProjectile : Projectile, ChasingProjectileInterface {
	protected Transform targetToChase;
	protected Vector3 offset;

	[Range(0,1)]
	public float chaseProbability = .5f;

	protected Vector3 shotDirection;
	
	// Update is called once per frame
	protected override void Update () {
		if (chaseProbability > 0f && targetToChase != null) {
			Vector3 directionToTarget = (targetToChase.position + offset - this.transform.position).normalized;
            // The signed angle is scaled twice by chaseProbability: at 0.5 with deltaTime 0.02,
            // this factor is 0.51 and the Lerp below halves it, so about a quarter of the angle
            // error is turned per frame.
            float angle = AngleDirection.AngleSigned(this.direction, directionToTarget, Vector3.forward) * Mathf.Lerp(InGameTime.deltaTime, 1, chaseProbability);
			transform.Rotate (Vector3.forward, Mathf.Lerp(0f, angle, chaseProbability), Space.World);
			// The new heading is taken from the rotated right axis.
			this.direction = this.transform.right;
		} else {
			this.direction = shotDirection;
		}
		base.Update ();
	}

	public override void Shot (Vector3 direction_, float speed_, Transform shooter_, Damageable target) {
		shotDirection = direction_.normalized;
		if (target != null) {
			SetTarget(target.transform);
		} else {
			SetTarget(null);
		}
		base.Shot (direction_, speed_, shooter_, target);
	}

	public void SetTarget(Transform target) {
		if (target != null) {
			targetToChase = target.transform;
			Collider2D collider = target.GetComponent<Collider2D>();
			Vector3 aimOffset = Vector3.zero;
			if (collider != null) {
				// Aims at the collider's bounds center rather than the transform's pivot; with no
				// collider the offset stays zero.
				aimOffset = collider.bounds.center - target.transform.position;
			}
			offset = aimOffset;
		}
		else {
			offset = Vector3.zero;
			targetToChase = null;
		}
	}
}

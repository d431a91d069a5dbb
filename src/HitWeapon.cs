/*
 * A weapon that applies one attack to every target its hit range detector reports. It sets
 * currentTarget to each target in turn, then restores the saved target. Without an assigned
 * detector it falls back to the base weapon's rangeDetector.
 */
using UnityEngine;

public class HitWeapon : Weapon {

	public TargetsRangeDetector hitRangeDetector;

	protected override void Awake() {
		base.Awake ();
		if (hitRangeDetector == null)
			hitRangeDetector = rangeDetector;
	}

	protected override void AttackInternal(float chargedRatio = 0f) {
		var savedTarget = currentTarget;
		var targets = hitRangeDetector.GetCurrentTargets();
		// Only the first targetsDetected entries of the returned array are read.
		for (int i = 0; i < hitRangeDetector.targetsDetected; i++) {
			currentTarget = targets[i];
			base.AttackInternal(chargedRatio);
		}
		currentTarget = savedTarget;
		// The charge is reset once, after all targets have been hit with the same charged ratio.
		chargeTime = 0f;
	}

	public override bool HasTargetsInRange (bool update = false) {
		if (hitRangeDetector == null)
			return false;
		if (update)
			hitRangeDetector.CheckTargets (true);
		return hitRangeDetector.targetsDetected > 0;
	}
}

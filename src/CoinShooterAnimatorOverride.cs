/*
 * Swaps a shot projectile's animator controller according to the factor of the projectile's first
 * damage. Start subscribes to the weapon's shot event and sorts the factor table in ascending
 * order. Each shot then takes the controller of the highest entry whose factor does not exceed the
 * damage factor, or the first entry if none qualifies.
 */
using UnityEngine;
using System.Collections.Generic;
using GARNOVO;

public class CoinShooterAnimatorOverride : MonoBehaviour {

	[System.Serializable]
	public struct FactorsToControllers {
		public float factor;
		public AnimatorOverrideController controller;
	}

	[SerializeField]
	protected ProjectilesWeapon weapon;
	[SerializeField]
	protected FactorsToControllers[] factorsToControllers = new FactorsToControllers[0];
	// Use this for initialization
	void Start () {
		if (weapon != null)
			weapon.shotListeners += OnProjectileShot;

		List<FactorsToControllers> sortedFactors = new List<FactorsToControllers>(factorsToControllers);
		// The ascending order is required by the early break in the lookup loop.
		sortedFactors.Sort((FactorsToControllers x, FactorsToControllers y) => {
			if (x.factor < y.factor)
				return -1;
			else if (x.factor > y.factor)
				return 1;
			else
				return 0;
		});
		factorsToControllers = sortedFactors.ToArray();
	}

	void OnDestroy() {
		if (weapon != null)
			weapon.shotListeners -= OnProjectileShot;
	}

	protected void OnProjectileShot(Projectile projectile, Damageable target, float chargedRatio, Vector3 direction) {
		Animator animator = projectile.animator;
		if (animator == null || factorsToControllers.Length == 0)
			return;

		// Used as the damage factor when the projectile carries no damages.
		float damageFactor = 1f;
		Damage[] damages = projectile.damages;
		if (damages.Length > 0)
			damageFactor = damages[0].factor;

		AnimatorOverrideController controller = factorsToControllers[0].controller;
		// With factors 0.5, 1 and 2 and a damage factor of 1.5, the controller for 0.5 is replaced
		// by the one for 1, and the loop stops at 2; a factor of 0.3 keeps the first entry.
		for (int index = 1; index < factorsToControllers.Length; ++index) {
			FactorsToControllers currentFactors = factorsToControllers[index];
			if (currentFactors.factor > damageFactor)
				break;
			else
				controller = currentFactors.controller;
		}

		// An entry with no controller leaves the animator as it was.
		if (controller != null)
			animator.OverrideRuntimeController(controller);
	}
}

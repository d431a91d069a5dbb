/*
 * Drives a looping FMOD attack event for a weapon that fires continuously. Each frame it checks
 * whether the weapon, or else its optional triggerer, is attacking with ammo left. On a change it
 * sets the event's "TR_Generic" parameter to 1 or 0. It also starts or stops the event when the
 * weapon's GameObject becomes active or inactive. Awake creates the parameter that Start and the
 * update calls rely on.
 */
using UnityEngine;
using GARNOVO.FMODExtensions;

public class ContinuousWeaponAudio : WeaponAudio {

	[SerializeField]
	protected WeaponAttackTriggerer triggerer;
	[SerializeField]
	protected FMODEventWrapper attackEvent;

	protected FMODParameterWrapper activityParameter;

	protected bool wasAttacking;
	protected bool wasActive;

	void Awake() {
		attackEvent.Initialize (weapon.transform);
		activityParameter = attackEvent.GetParameter ("TR_Generic");
	}

	protected override void Start() {
		base.Start ();
		activityParameter.SetValue (0f);
		UpdateState (weapon.attackingContinuously);
	}

	void OnDisable() {
		// Always consider the weapon as stopped when disabled
		UpdateState (false);
		UpdateActiveState (false);
	}

	void Update () {
		attackEvent.UpdatePosition ();		
		bool attackState = weapon.attackingContinuously;
		if (triggerer != null && attackState == false) {
			attackState = triggerer.attackingContinuously;
		}
		// An empty weapon counts as not attacking, which drops the parameter to 0 while the event
		// keeps playing.
		attackState = attackState && !weapon.IsEmpty();
		if (attackState != wasAttacking) {			
			UpdateState (attackState);
		}
		if (weapon.gameObject.activeInHierarchy != wasActive) {
			// Since the active state differs from wasActive, passing !wasActive is the new
			// activation state.
			UpdateActiveState (!wasActive);
		}
	}

	void UpdateActiveState(bool currentActivationState) {
		if (currentActivationState == false) {
			attackEvent.Stop();
		} else {
			attackEvent.Start(false);
		}
		wasActive = currentActivationState;
	}

	void UpdateState(bool currentAttackState) {
		if (currentAttackState) {
			activityParameter.SetValue (1f);
			attackEvent.Start (false);
		} else {
			// Weapon is still on but is being unloaded
			activityParameter.SetValue (0f);
		}
		wasAttacking = currentAttackState;
	}
}

/*
 * Shows a weapon's charge with a scaling sprite, a particle emission rate, an animator bool and a
 * looping sound whose parameter follows the charge ratio, plus a trigger and a one-shot sound when
 * the charge completes. Awake registers it as the weapon's charge delegate, so every set of the
 * weapon's chargeTime reaches OnWeaponChargeChanged: a charge time above zero starts or updates
 * the effect, and zero stops it. Update only moves the loading sound with the object, so the
 * component is enabled only when trackPosition is set.
 */
using UnityEngine;
using GARNOVO.FMODExtensions;

public class WeaponChargeEffect : MonoBehaviour, WeaponChargeDelegate {

	// References
	public Weapon weapon;

	public ParticleSystem chargeParticleSystem;
	/// <summary>
	/// The running emission rate is this value times the charge ratio.
	/// </summary>
	protected float initialEmissionRate;

	public SpriteRenderer chargeSprite;
	/// <summary>
	/// Multiplied by the charge ratio while charging.
	/// </summary>
	protected Vector3 initialScale;

	[SerializeField]
	protected Animator animator;

	/// <summary>
	/// wasCharging limits StartChargingEffect to the first change of a charge; isFullyCharged
	/// limits the full-charge trigger and sound to once until the charge stops.
	/// </summary>
	protected bool wasCharging;
	protected bool isFullyCharged;

	[Tooltip("Played just when the weapon becomes fully charged")]
	[SerializeField]
	protected FMODEventWrapper chargedEvent;
	[Tooltip("Played when the weapon is loading")]
	[SerializeField]
	protected FMODEventWrapper loadingEvent;
	protected FMODParameterWrapper loadingParameter;
	public const string WEAPON_LOADING_NAME_PARAM = "Time";

	[SerializeField]
	protected bool trackPosition = true;

	void Awake() {

		if ( chargedEvent != null ) chargedEvent.Initialize( transform );
		if ( loadingEvent != null ) {
			loadingEvent.Initialize( transform );
			loadingParameter = loadingEvent.GetParameter( WEAPON_LOADING_NAME_PARAM );
		}

		if ( chargeSprite != null ) initialScale = chargeSprite.transform.localScale;
		if ( chargeParticleSystem != null ) {
			// This is set off for no reason
			var particleMain = chargeParticleSystem.main;
			particleMain.prewarm = true;
			initialEmissionRate = chargeParticleSystem.emission.rateOverTime.constantMax;
		}

		// Replaces any delegate already set on the weapon; OnDestroy clears it only while it is
		// still this one.
		if ( weapon != null ) weapon.weaponChargeDelegate = this;
		enabled = trackPosition;
	}

	private void OnDisable() {
		loadingEvent.Stop();
		chargedEvent.Stop();
	}

	private void OnDestroy() {
		if ( weapon != null && weapon.weaponChargeDelegate == this ) weapon.weaponChargeDelegate = null;
	}

	protected virtual void Update() {
		loadingEvent.UpdatePosition();
	}

	/// <summary>
	/// The passed ratio is ignored and values are read back from the weapon; charge times at or
	/// below float.Epsilon count as stopped.
	/// </summary>
	public virtual void OnWeaponChargeChanged( Weapon weapon, float ratio ) {
		float loadTime = weapon.chargeTime;
		if ( loadTime <= float.Epsilon ) {
			StopChargingEffect();
		} else {
			if ( !wasCharging ) StartChargingEffect();
			float proportion = weapon.chargeRatio;
			UpdateChargeRatio( proportion );
		}
	}

	protected virtual void StopChargingEffect() {
		wasCharging = false;
		isFullyCharged = false;
		if ( chargeSprite != null ) chargeSprite.enabled = false;
		if ( animator != null && animator.gameObject.activeInHierarchy ) animator.SetBool( HashedParameters.B_ATTACK, false );
		if ( chargeParticleSystem != null ) {
			var emission = chargeParticleSystem.emission;
			emission.enabled = false;
		}
		loadingEvent.Stop();
	}

	protected virtual void StartChargingEffect() {
		wasCharging = true;
		if ( chargeSprite != null ) chargeSprite.enabled = true;
		if ( animator != null && animator.gameObject.activeInHierarchy ) animator.SetBool( HashedParameters.B_ATTACK, true );
		loadingEvent.Start();
	}

	protected virtual void UpdateChargeRatio( float proportion ) {
		// A ratio of 0.5 halves the initial scale.
		if ( chargeSprite != null ) chargeSprite.transform.localScale = initialScale * proportion;

		if ( chargeParticleSystem != null ) {
			var emission = chargeParticleSystem.emission;
			emission.enabled = true;
			if ( !chargeParticleSystem.isPlaying ) chargeParticleSystem.Play();
			var rate = emission.rateOverTime;
			// rateOverTime is a struct copy, so it is written back for the change to apply.
			rate.constantMax = initialEmissionRate * proportion;
			emission.rateOverTime = rate;
		}

		if ( loadingParameter != null && loadingEvent != null ) {
			loadingParameter.SetValue( proportion );
		}

		// The trigger and sound fire once when chargeTime first reaches timeToCharge.
		bool wasCharged = weapon.isCharged;
		if ( wasCharged && !isFullyCharged ) {
			isFullyCharged = true;
			if ( animator != null ) animator.SetTrigger( HashedParameters.TR_GENERIC );
			if ( chargedEvent != null ) chargedEvent.Start();
		}
	}
}

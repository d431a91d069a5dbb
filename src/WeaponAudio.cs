/*
 * Plays sounds for a weapon's events: a damage sound when it deals damage, a reload sound on
 * reloads and on batch changes that leave the batch unloaded but the clip not depleted, and a
 * cannot-attack sound when an attack is refused while the clip is empty. Handlers on the weapon
 * and its loader are added in Start and removed in OnDestroy, and all three sounds stop when the
 * component is disabled.
 */
using UnityEngine;
using GARNOVO.FMODExtensions;

public class WeaponAudio : MonoBehaviour {
	[SerializeField]
	protected FMODEventWrapper damageEvent;
	[SerializeField]
	protected FMODEventWrapper reloadEvent;
	[SerializeField]
	protected FMODEventWrapper cannotAttackEvent;

	[SerializeField]
	protected Weapon weapon;

	protected virtual void Start () {
		damageEvent.Initialize( transform );
		reloadEvent.Initialize( transform );
		cannotAttackEvent.Initialize( transform );

		if ( weapon != null ) {
			weapon.damageListeners += OnWeaponDamaged;
			weapon.weaponCannotAttackListeners += OnWeaponCannotAttack;

			// Loader events are only hooked when the weapon has a loader at Start.
			WeaponClipLoader loader = weapon.clipLoader;
			if ( loader != null ) {
				loader.batchChangedListeners += OnBatchLoaded;
				loader.reloadListeners += OnWeaponReloaded;
			}
		}
	}

    private void OnDisable()
    {
        damageEvent.Stop();
        reloadEvent.Stop();
        cannotAttackEvent.Stop();
    }

    protected virtual void OnDestroy() {
		if ( weapon != null ) {
			weapon.damageListeners -= OnWeaponDamaged;
			weapon.weaponCannotAttackListeners -= OnWeaponCannotAttack;

			WeaponClipLoader loader = weapon.clipLoader;
			if ( loader != null ) {
				loader.batchChangedListeners -= OnBatchLoaded;
				loader.reloadListeners -= OnWeaponReloaded;
			}
		}
	}

	/// <summary>
	/// On editor reset, the Weapon on the same GameObject is picked.
	/// </summary>
	void Reset() {
		weapon = GetComponent<Weapon>();
	}

	protected void OnWeaponDamaged( Weapon weapon, Damageable damageable, int amount ) {
		if ( damageEvent == null ) return;
		damageEvent.Start();
	}

	/// <summary>
	/// Runs on each batch change; the sound plays only when the batch is now unloaded and the clip
	/// is not depleted.
	/// </summary>
	protected void OnBatchLoaded( WeaponClipLoader clipLoader, bool fullReload, int amountReloaded ) {
		if ( reloadEvent == null ) return;
		// Loaded does not mean ready, btw.
		// So don't play isLoaded
		if ( !clipLoader.batchLoaded && !clipLoader.isDepleted ) reloadEvent.Start();
	}

	protected void OnWeaponReloaded( WeaponClipLoader clipLoader, bool fullReload, int amountReloaded ) {
		if ( reloadEvent == null ) return;
		reloadEvent.Start();
	}

	protected void OnWeaponCannotAttack( Weapon weapon ) {
		if ( cannotAttackEvent == null || weapon == null ) return;
		// Only an empty weapon plays the sound; refusals during cooldowns or animation waits stay
		// silent.
		if ( weapon.IsEmpty() ) cannotAttackEvent.Start();
	}
}

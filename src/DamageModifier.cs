/*
 * Base for components that change a weapon for a limited number of attacks. Assigning weapon first
 * detaches from the old weapon, restoring its clip loader counts and calling RestoreEffect. It
 * then saves the new weapon's clip counts, overwrites them with numberOfUses, subscribes to
 * attacks and calls ApplyEffect. Each attack spends uses until none remain, and then the component
 * destroys itself. A value of -1 never runs out, while 0 or other negatives apply nothing.
 */
using UnityEngine;

public abstract class DamageModifier : MonoBehaviour {
	/// <summary>
	/// -1 means unlimited: attacks never reduce the count.
	/// </summary>
	public int numberOfUses = -1;
	protected int previousNumberOfUses = -1;
	protected int currentNumberOfUses;
	protected int previousCurrentNumberOfUses;
	protected int previousTotalUsesLeft;
	public bool autoAttachToWeapon = true;

	[HideInInspector]
	[SerializeField]
	protected Weapon mWeapon;
	public Weapon weapon {
		get {
			return mWeapon;
		}
		set {
			if (mWeapon == value)
				return;

			// Puts back the clip counts saved on attach before the effect is restored; a modifier
			// that applied nothing restores nothing.
			if (mWeapon != null && (numberOfUses > 0 || numberOfUses == -1)) {
				mWeapon.attackListeners -= OnWeaponAttacked;

				WeaponClipLoader previousClip = mWeapon.clipLoader;
				if (previousClip != null) {
					previousClip.numberOfUses = previousNumberOfUses;
					previousClip.currentNumberOfUses = previousCurrentNumberOfUses;
					previousClip.SetTotalUsesLeft(previousTotalUsesLeft);
				}
				RestoreEffect ();
			}

			mWeapon = value;

			InitializeWeapon ();
		}
	}

	void Start() {
		if (autoAttachToWeapon)
			AutoAttach ();
	}

	void OnDestroy() {
		weapon = null;
	}

	public void Initialize() {
		Weapon oldWeapon = weapon;
		// Clearing and then reassigning bypasses the equality check in the setter, forcing a full
		// detach and reattach with the current settings.
		weapon = null;
		weapon = oldWeapon;
	}

	protected virtual void AutoAttach() {
		if (weapon == null) {
			weapon = GetComponent<Weapon>();
			// The root's hierarchy is searched only when this object is not itself the root.
			if (weapon == null && this.transform != this.transform.root) {
				weapon = this.transform.root.GetComponentInChildren<Weapon>();
			}
		}
		if (weapon != null) {
			// Parents this object under the weapon it attached to.
			this.transform.parent = weapon.transform;
		}
	}

	protected void InitializeWeapon() {
		if (weapon != null) {
			if (numberOfUses > 0 || numberOfUses == -1) {
				WeaponClipLoader clipLoader = this.mWeapon.clipLoader;
				if (clipLoader != null) {
					previousNumberOfUses = clipLoader.numberOfUses;
					previousCurrentNumberOfUses = clipLoader.currentNumberOfUses;
					previousTotalUsesLeft = clipLoader.totalUsesLeft;
				}

				currentNumberOfUses = numberOfUses;
				if (clipLoader != null) {
					clipLoader.currentNumberOfUses = currentNumberOfUses;
					clipLoader.numberOfUses = numberOfUses;
				}
				mWeapon.attackListeners += OnWeaponAttacked;
				ApplyEffect ();
				if (weapon != null && weapon.weaponChangedListeners != null) {
					weapon.weaponChangedListeners (weapon);
				}
			}
		}
	}

	protected virtual void RestoreEffect() {
	}
	
	protected abstract void ApplyEffect();

	protected void OnWeaponAttacked(Weapon weapon, float chargedRatio) {
		if (numberOfUses == -1)
			return;
		// A fully charged attack (ratio exactly 1) costs 15 uses and any other costs 1; from 100
		// uses, six charged shots leave 10, and a seventh ends the modifier.
		currentNumberOfUses -= chargedRatio == 1f ? 15 : 1;
		if (currentNumberOfUses <= 0) {
			weapon = null;
			// Destroying the component runs OnDestroy, which clears the weapon property and so
			// restores the clip counts and the effect.
			Destroy(this);
		}
	}
}

/*
 * Mirrors a weapon's charge ratio on a slider every frame, and disables itself while no weapon is
 * set.
 */
using UnityEngine;

public class ChargeWeaponUI : MonoBehaviour {
    public Weapon mWeapon;
    public Weapon weapon {
        get {
            return mWeapon;
        }
        set {
            mWeapon = value;
            enabled = mWeapon != null;

            UpdateUI();
        }
    }

    public UISlider chargeSlider;

    void Start() {
        // The self-assignment runs the setter for a weapon set in the inspector.
        weapon = weapon;
    }

    void Update() {
        UpdateUI();
    }

    void UpdateUI() {
        if (weapon == null || weapon.timeToCharge == 0) {
            return;
        }

        chargeSlider.value = weapon.chargeRatio;
    }

    public void SetWeapon(Weapon weapon_) {
        weapon = weapon_;
    }
}

/*
 * Gives a weapon random critical hits by hooking its will-damage event: on each hit, with
 * probability rate, every damage factor is multiplied by factor.
 */
using UnityEngine;

public class WeaponAddCriticDamage : MonoBehaviour {

    [SerializeField]
    protected Weapon weapon;

    [SerializeField, Range(0,1f)]
    public float rate = 0.025f;
    [SerializeField]
    public float factor = 5f;

    private void Awake()
    {
        // The field is cleared first so UpdateWeapon sees a change and subscribes.
        Weapon w = weapon;
        weapon = null;
        UpdateWeapon(w);
    }

    private void OnDestroy()
    {
        UpdateWeapon(null);
    }

    protected virtual void Reset()
    {
        if (weapon == null)
        {
            weapon = GetComponent<Weapon>();
        }
    }

    public virtual void UpdateWeapon(Weapon value)
    {
        if (weapon == value) return;

        if (weapon != null)
        {
            weapon.willDamageListeners -= OnWeaponWillDamage;
        }
        weapon = value;
        if (weapon != null) weapon.willDamageListeners += OnWeaponWillDamage;
    }

	void OnWeaponWillDamage( Weapon weapon, Damageable damageable, ref Damage[] damages ) {
		// Random.value lies in 0..1, so rate 0.025 gives about a 2.5% chance and rate 0 never
		// crits.
		if ( Random.value >= rate ) return;
		AddCriticDamage( ref damages );
	}

    protected void AddCriticDamage( ref Damage[] damages )
    {
        for ( int i = 0, c = damages.Length; i < c; ++i ) {
			// Factors multiply, e.g. 1 * 5 = 5; the weapon sets its own damages' factors back to 1
			// after the hit.
			damages[i].factor *= factor;
		}
    }
}

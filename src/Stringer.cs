/*
 * A troop whose weapon shoves each damaged body with an impulse. Start subscribes to the weapon's
 * will-damage event, and OnDestroy removes that subscription.
 */
using GARNOVO;
using UnityEngine;

public class Stringer : GenericTroop
{
    [SerializeField]
    protected float tractionForce = 5.0f;
    
    // Use this for initialization
    protected override void Start ()
    {
        if(weapon != null)
        {
            weapon.willDamageListeners += OnWeaponWillDamageTarget;
        }

        base.Start();
    }
    
    protected override void OnDestroy()
    {
        if (weapon != null)
        {
            weapon.willDamageListeners -= OnWeaponWillDamageTarget;
        }

        base.OnDestroy();
    }

    public void OnWeaponWillDamageTarget(Weapon weapon, Damageable damageable, ref Damage[] damages)
    {
        Rigidbody2D rigidbody2D = damageable.GetComponent<Rigidbody2D>();
        if(rigidbody2D == null)
        {
            return;
        }

        // The direction runs from this troop to the target and is not normalized, so the impulse
        // grows with distance. For example, a target 2 units away with mass 1 and tractionForce 5
        // receives an impulse of 10.
        Vector3 direction = damageable.transform.position - transform.position;
        rigidbody2D.AddForce(direction * rigidbody2D.mass * tractionForce, ForceMode2D.Impulse);
    }
}

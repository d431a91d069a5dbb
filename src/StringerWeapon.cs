using UnityEngine;

/**
 *	Stringer weapon specialization changing projectile behavior on damage
 */
public class StringerWeapon : ProjectilesWeapon
{
    /** Force used to mimic winching effect */
    public float attractForcePerUnit = 5f;
    
	public override void OnProjectileDamage(Projectile projectile, int amount, Damageable damageable)
	{
        //Do not process it if damage is 0, nothing to add there
        if (amount == 0)
            return;

        //Item grappling mechanic, use physics !!
        Rigidbody2D rigidbody = damageable.GetComponent<Rigidbody2D>();
        if(rigidbody != null)
        {
            //Apply a force towards the original trajectory
            Vector3 direction = projectile.transform.right;
            float distance = (Vector3.Distance(damageable.transform.position, transform.position)); //Relative to shooter

            // The clamp sets a floor of 2 units, so a target 1 unit away is pushed as if 2 away; a
            // farther target gets a proportionally stronger impulse, e.g. 6 units at 5 per unit
            // gives 30.
            rigidbody.AddForce(direction * attractForcePerUnit * Mathf.Clamp(distance, 2f, distance), ForceMode2D.Impulse);
        }

        base.OnProjectileDamage(projectile, amount, damageable);
	}
}

using UnityEngine;

/**
 *	Specialized projectile weapon class having a charge feature
 */
public class ThrowingWeapon : ProjectilesWeapon
{
    /** The min projectile speed, when charge is null */
	public float minForce = 5f; 
    /** The max projectile speed, when charge is full */
	public float maxForce = 15f;  


    public override void Attack(float chargeTime_ = 0f, Damageable damageable = null)
    {
        chargeTime = chargeTime_;
        // chargeTime must be stored before chargeRatio is read, since the ratio is derived from
        // it; a full charge gives maxForce and none gives minForce.
        projectileSpeed = Mathf.Lerp(minForce, maxForce, chargeRatio);
        base.Attack(chargeTime, damageable);
    }
}

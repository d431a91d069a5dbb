using UnityEngine;

/**
 *	Specialization of the projectile class to provide an update based on physics instead of a simple translation
 */
public class ThrowingProjectile : Projectile 
{
	[SerializeField]
	public Rigidbody2D rigidbody = null;

    public bool loseDamageWithSpeed = false;
    public float minFactorForMaxDamage = 0.85f;
    public float maxFactorForMinDamage = 0.25f;
    public float minDamageFactor = 0.25f;

	/** The shooting speed is the speed right as it left the weapon */
	protected float shootingSpeed
	{
        get { return currentSpeed; }
    }

	protected override void Awake () 
	{
		base.Awake();
		if (rigidbody == null)
			rigidbody = GetComponent<Rigidbody2D>();
	}

	protected override void Update()
	{
		//The rigidbody drives the movement, only collisions and lifetime are handled here
		CheckCollisions();

		// lastPosition is stored after the collision check so the next frame's check covers the
		// path moved since this one.
		lastPosition = transform.position;

		currentLifeTime += InGameTime.deltaTime;    //time can be dilated, adjust accordingly
		if (currentLifeTime > lifeTime )
        {
			LifeTimeOver();
        }
	}

	public override void Shot(Vector3 direction_, float speed_, Transform shooter_, Damageable target)
	{
		base.Shot(direction_, speed_, shooter_, target);
		if (rigidbody != null)
		{
			//Overwrite the velocity of the rigidbody without taking into account the current velocity
			rigidbody.velocity = Vector2.zero;			
			// Velocity is cleared first so the impulse alone sets the launch speed, whatever the
			// body was carrying before.
			rigidbody.AddForce(direction_ * speed_, ForceMode2D.Impulse);
		}
	}

	public override void Dispose()
	{
		if (rigidbody != null)
            rigidbody.velocity = Vector2.zero;

		base.Dispose();
	}

	protected override int DealDamage(Damageable damageable, Vector3 impactPosition, Vector3 impactNormal)
	{
        if (!loseDamageWithSpeed || rigidbody == null)
            return base.DealDamage(damageable, impactPosition, impactNormal);
        
        float factor = 1f;
        // A zero launch speed would make the lerp divide by zero, so full damage is kept instead.
        if (!Mathf.Approximately(currentSpeed, 0f))
        {
            float minSpeedForMaxDamage = currentSpeed * minFactorForMaxDamage;
            float maxSpeedForMinDamage = currentSpeed * maxFactorForMinDamage;
            // With a launch speed of 10 and the default factors, speed 2.5 or less gives 25%
            // damage, 8.5 or more gives full damage, and 5.5 lands halfway, about 62%.
            factor = Mathf.Lerp(minDamageFactor, 1f, Mathf.Abs(Mathf.Max(0f, rigidbody.velocity.magnitude - maxSpeedForMinDamage) / (minSpeedForMaxDamage - maxSpeedForMinDamage)));
        }

        return damageable.ReceiveDamageFromShot(impactPosition, direction, this, factor);
    }
}

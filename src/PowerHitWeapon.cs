using UnityEngine;

/// <summary>
/// Weapon whose job is to hit things very hard,
/// instead of many times.
/// </summary>
public class PowerHitWeapon : HitWeapon
{
	public Vector3 repelForce = new Vector3(4f, 4f, 0f);
	public float shakeIntensity = 1f;

	protected override void AttackInternal(float chargedRatio = 0f)
	{
		// The camera shakes on every attack, even a miss.
		Shake.StartCameraShake(shakeIntensity);
		
		base.AttackInternal(chargedRatio);
	}

	protected override void DealDamage(Damageable damageable, bool charged)
	{
		if (damageable == null)
		{
			return;
		}

		base.DealDamage(damageable, charged);

		Rigidbody2D rigidbody2D = damageable.GetComponent<Rigidbody2D>();

		if (rigidbody2D != null)
		{
			// Pushes the target back along -right and up, scaled per axis by repelForce, as one
			// impulse.
			rigidbody2D.AddForce((Vector3.Scale(-transform.right + Vector3.up, repelForce)), ForceMode2D.Impulse);
		}
	}
}

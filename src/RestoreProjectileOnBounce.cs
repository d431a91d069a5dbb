/*
 * Whenever the object collides in 3D or 2D physics, resets the linked projectile's hit list and
 * budget so it can damage the same targets again after a bounce.
 */
using UnityEngine;

public class RestoreProjectileOnBounce : MonoBehaviour
{
	[SerializeField]
	protected Projectile projectile;

	private void Reset()
	{
		if (projectile == null)
		{
			projectile = GetComponent<Projectile>();
		}
	}

	private void OnCollisionEnter(Collision collision)
	{
		if( projectile == null)
		{
			return;
		}

		projectile.ResetTargetsHit();
	}

	private void OnCollisionEnter2D(Collision2D collision)
	{
		if (projectile == null)
		{
			return;
		}

		projectile.ResetTargetsHit();
	}
}

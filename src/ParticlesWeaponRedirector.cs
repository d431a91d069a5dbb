/*
 * Forwards 3D and 2D particle collision callbacks from this object to a ParticlesWeapon set in the
 * inspector, whose OnParticlesCollided handles the damage.
 */
using UnityEngine;

public class ParticlesWeaponRedirector : MonoBehaviour 
{
	[SerializeField]
	protected ParticlesWeapon particlesWeapon;

	protected void OnParticleCollision(GameObject other)
	{
		particlesWeapon.OnParticlesCollided(other);
	}

	protected void OnParticleCollision2D(GameObject other)
	{
		particlesWeapon.OnParticlesCollided(other);
	}
}

/*
 * Declares particle and splatter spawning contracts; both share
 * ParticlesEstimatedAtPosition(Vector3) with one signature, so a class implementing both can
 * satisfy it with a single method.
 */
using UnityEngine;

namespace BloodyPhysicsParticles
{
	public interface IBloodyParticleSystem
	{
		void CreateStreak(int amount, float impulse, float size, float lifeTime);
		void CreateParticle(Vector2 position, Vector2 impulse, Color color, float size, float lifeTime);
		int ParticlesEstimatedAtPosition(Vector3 position);
	}

	public interface IBloodySplatterSystem
	{
		void CreateSplat(Vector2 position, Color color, float size);
		int ParticlesEstimatedAtPosition(Vector3 position);
	}
}

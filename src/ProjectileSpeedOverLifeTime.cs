/*
 * Scales a projectile's speed each frame by a curve sampled at its lifetime ratio; for example, an
 * initial speed of 4 and a curve value of 0.5 give 2. The captured initial speed is restored when
 * the component is disabled.
 */
using UnityEngine;

public class ProjectileSpeedOverLifeTime : MonoBehaviour
{
	[SerializeField]
	protected Projectile projectile;

	[SerializeField]
	protected AnimationCurve speedOverLifetime;

	protected float initialSpeed;

	private void OnEnable()
	{
		initialSpeed = projectile.currentSpeed;
	}

	private void OnDisable()
	{
		projectile.currentSpeed = initialSpeed;
	}

	private void Start()
	{
		initialSpeed = projectile.currentSpeed;
	}

	private void Update()
	{
		projectile.currentSpeed = initialSpeed * speedOverLifetime.Evaluate(projectile.lifeTimeRatio);
	}
}

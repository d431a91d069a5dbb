/*
 * A weapon whose hits come from particle collisions. Continuous attacks switch the particle
 * system's emission on at start or reload and off at stop, while single attacks emit one fixed
 * burst. Collision callbacks, on this object or forwarded by a redirector, find a Damageable on
 * the struck object and apply the damages scaled by damageFactor and the charged factor, then
 * restore the weapon's damages.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Creates a weapon whose damage is done by a particle system.
/// </summary>
public class ParticlesWeapon : Weapon
{
	[Tooltip("Factors the damage done by this amount, so there is no need to use a really low damage amount (10 instead of 1 with 0.1, for instance)")]
	[SerializeField]
	protected float damageFactor = 0.05f;
	[Tooltip("Divides the number of hits, so there can be multiple particles being shown, but the collision does not scale so fast")]
	[SerializeField]
	protected int hitsForFullDamage = 4;
	[SerializeField]
	protected int emittedPerAttack = 4;

	protected int numberOfHits;
	protected List<ParticleCollisionEvent> collisions = new List<ParticleCollisionEvent>(1);

	[Header("Particles weapon specific")]
	[SerializeField]
	protected ParticleSystem particles;

	public override void AttackContinuous (Damageable damageable)
	{
		currentTarget = damageable;

		// Repeated calls while already attacking only update the target.
		if (mAttackingContinuously)
		{
			return;
		}

		// Read before the base call so emission starts only if the weapon was ready at that moment
		// and is not empty.
		var wasReady = ready; 

		base.AttackContinuous(damageable);

		if (particles != null)
		{
			particles.EnableEmission(wasReady && !IsEmpty());
		}
	}

	protected override void KeepAttackingContinuous (Damageable damageable, bool justReloaded = false)
	{
		if (justReloaded && particles != null)
		{
			particles.EnableEmission(true);
		}

		base.KeepAttackingContinuous (damageable, justReloaded);
	}

	public override void StopAttack()
	{
		base.StopAttack();

		if (particles != null)
		{
			particles.EnableEmission(false);
		}
	}

	protected override void AttackInternal(float chargedRatio = 0f)
	{
		// In continuous mode emission is already running; otherwise a burst of emittedPerAttack
		// particles is emitted and emission is switched off again.
		if (!attackingContinuously)
		{
			if (particles != null)
			{
				particles.EnableEmission(true);
				particles.Emit(emittedPerAttack);
				particles.EnableEmission(false);
			}
		}
	}

	protected void OnParticleCollision(GameObject other)
	{
		OnParticlesCollided(other);
	}

	protected void OnParticleCollision2D(GameObject other)
	{
		OnParticlesCollided(other);
	}

	public void OnParticlesCollided(GameObject other)
	{
		Damageable damageable = other.GetComponent<Damageable>();

		if (damageable == null)
		{
			return;
		}

		// Reuses the collisions list; the count is the number of collision events with that
		// object, and zero ends the hit below.
		int numberOfHits = particles.GetCollisionEvents(other, collisions);

		DealDamageFromParticles(damageable, isCharged, collisions, numberOfHits);
	}

	protected void DealDamageFromParticles(Damageable damageable, bool charged, List<ParticleCollisionEvent> collisions, int numberOfHits)
	{
		if (damageable == null)
		{
			return;
		}

		if (numberOfHits == 0)
		{
			return;
		}

		// With the default damageFactor 0.05 and no charge the factor is 0.05; the last argument
		// is true whenever the factor differs from 1.
		var factor = damageFactor * (charged ? chargedPowerFactor : 1f);

		Damage[] transferedDamage = null;

		TransferDamagesWithFactor(damageable, ref transferedDamage, factor, !Mathf.Approximately(factor, 1f));

		if (transferedDamage == null)
		{
			return;
		}

		WeaponWillDamage(damageable, ref transferedDamage);

		int damagesReceived = damageable.ReceiveDamage(transferedDamage, additionalDamages, teamID, attacker, 1f);

		NotifyDamage(damagesReceived, damageable);

		RestoreDamages(ref damages);
	}
}

/*
 * Spawns an effect from the EffectInstantiator for every projectile that
 * ProjectilesWeaponAddCriticDamage reports as critical and attaches it through
 * ProjectileCriticEffect, so the spawned effect must carry that component. The subscription is
 * made in Start and removed in OnDestroy.
 */
using UnityEngine;

public class ProjectilesCriticEffectInstantiator : MonoBehaviour
{
	[SerializeField]
	protected ProjectilesWeaponAddCriticDamage criticDamage;

	[SerializeField]
	protected EffectInstantiator effectInstantiator;

	private void Start()
	{
		criticDamage.criticShotListeners += OnCriticProjectileShot;
	}

	private void OnDestroy()
	{
		if (criticDamage != null)
		{
			criticDamage.criticShotListeners -= OnCriticProjectileShot;
		}
	}

	/// <summary>
	/// The editor calls this when the component is added or reset, and it fills empty references
	/// from the same GameObject.
	/// </summary>
	private void Reset()
	{
		if (criticDamage == null)
		{
			criticDamage = GetComponent<ProjectilesWeaponAddCriticDamage>();
		}

		if (effectInstantiator == null)
		{
			effectInstantiator = GetComponent<EffectInstantiator>();
		}
	}

	private void OnCriticProjectileShot(Projectile projectile, float factor)
	{
		RecyclableObject effect = effectInstantiator.CreateEffect();
		ProjectileCriticEffect projectileCriticEffect = effect.GetComponent<ProjectileCriticEffect>();
		projectileCriticEffect.SetProjectile(projectile);
	}
}

/*
 * Sets a particle system's emission rate from emissionCurve evaluated at the fraction of health
 * lost, rechecking on each non-zero damage event and on start or enable; without a Damageable the
 * component removes itself.
 */
using UnityEngine;

public class ParticleDamageReactor : MonoBehaviour 
{
	[SerializeField]
	protected ParticleSystem particleSystem;
	[Tooltip("Value at 0 represents emission with no damage, at 1 emission when full damage is done")]
	[SerializeField]
	protected AnimationCurve emissionCurve;
	public Damageable damageable;

	private void Awake()
	{
		if (damageable == null)
		{
			damageable = GetComponent<Damageable>();
		}
		if (damageable == null)
		{
			Destroy (this);
			return;
		}
		damageable.listenersDamage += OnEntityDamaged;
	}

	private void OnDestroy()
	{
		if (damageable != null)
		{
			damageable.listenersDamage -= OnEntityDamaged;
		}
	}

	private void Start()
	{
		UpdateParticleSystem ();
	}

	private void OnEnable()
	{
		UpdateParticleSystem ();
	}

	public void OnEntityDamaged (Damageable damaged, int amount, Vector3 position, Vector3 vectorToDamage)
	{
		if (amount == 0 || particleSystem == null)
			return;
		
		UpdateParticleSystem ();
	}

	protected void UpdateParticleSystem()
	{
		if (particleSystem == null || damageable == null)
			return;
		
		float ratio = 0f;
		// Zero initial health keeps the ratio at 0; for example, 25 of 100 health gives 0.75, and
		// health above the initial clamps to 0.
		if (damageable.initialHealth != 0)
		{
			ratio = Mathf.Clamp01 (1f - (damageable.health / (float)damageable.initialHealth));
		}
		
		float newRate = emissionCurve.Evaluate (ratio);
		particleSystem.SetEmissionRateOverTime (newRate);
	}
}

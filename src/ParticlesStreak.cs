using UnityEngine;

public class ParticlesStreak : MonoBehaviour 
{
	public ParticleSystem particles;
	public BloodyPhysicsParticles.BloodyParticleEmitter[] bloodEmitters = new BloodyPhysicsParticles.BloodyParticleEmitter[0];
	public Color streakColor = Color.red;

	protected ParticleSystem.MinMaxCurve initialEmissionCurve;

	protected IEntityPool<ParticlesStreak> recyclePool;
	protected float deathTime;

	public bool streakOnEnable;

	protected float ratio = 1f;

	private void OnEnable()
	{
		for (int i = 0; i < bloodEmitters.Length; i++)
		{
			bloodEmitters [i].enabled = false;
		}

		if (streakOnEnable)
		{
			Streak ();
		}
	}

	private void OnDisable()
	{
		for (int i = 0; i < bloodEmitters.Length; i++)
		{
			bloodEmitters [i].enabled = false;
		}
	}
	
	void Update ()
	{
		// deathTime is set by Streak to now plus the particle duration, and after that the object
		// goes back to its pool once; without one, a RecyclableStreak beside it recycles it.
		if (Time.time > deathTime)
		{
			enabled = false;
			if (recyclePool != null)
			{
				recyclePool.Destroy (this);
				recyclePool = null;
			}
			else
			{
				SendMessage ("RecycleStreak", this, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	public void SetRecyclePool (IEntityPool<ParticlesStreak> pool)
	{
		recyclePool = pool;
	}

	public void StreakOverObject(Vector3 position, Vector3 direction, IEntityPool<ParticlesStreak> recyclePool_)
	{
		StreakRatioOverObject (position, direction, recyclePool_, 1);
	}

	public void StreakRatioOverObject(Vector3 position, Vector3 direction, IEntityPool<ParticlesStreak> recyclePool_, float ratio_)
	{
		ratio = ratio_;
		gameObject.SetActive(true);
		transform.position = position;
		transform.LookAt(position + direction);
		recyclePool = recyclePool_;
		// Update is needed only to return the object to a pool, so without a pool it stays
		// disabled. Set before Streak, as OnEnable and OnDisable switch the blood emitters off.
		enabled = recyclePool != null;
		Streak ();
	}

	public void Streak()
	{
		float maxDuration = 0f;
		for (int i = 0; i < bloodEmitters.Length; i++)
		{
			BloodyPhysicsParticles.BloodyParticleEmitter emitter = bloodEmitters [i];
			emitter.emissionMultiplier = ratio;
			emitter.enabled = true;
		}

		if (particles != null)
		{
			particles.startColor = streakColor;
			// Stopping first makes a streak that is already playing restart from the beginning.
			if (particles.isPlaying)
			{
				particles.Stop();
			}

			particles.SetEmissionCurveMultiplierOverTime (ratio);
			particles.Play ();
			if (particles.isStopped)
			{
				particles.Play();
			}
			// With no particle system the duration is 0, so the object is released on the next
			// Update.
			maxDuration = Mathf.Max (maxDuration, particles.main.duration);
		}

		deathTime = Time.time + maxDuration;
	}
}

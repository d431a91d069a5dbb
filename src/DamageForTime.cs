/*
 * Applies the configured damages to this object's Damageable every timeBetweenHits seconds of
 * in-game time. It removes itself after duration seconds, at once when there is no Damageable, or
 * when that Damageable's death listeners fire. With the defaults, hits land at about 3, 6, 9, 12
 * and 15 seconds.
 */
using UnityEngine;

public class DamageForTime : MonoBehaviour {
	protected float currentTime;
	protected float currentDuration;
	public float timeBetweenHits = 3.0f;
	public float duration = 15.0f;
	public TeamID teamID;
	public Damage[] damages = new Damage[0];
	protected Damageable damageable;
	
	// Use this for initialization
	void Start () {
		damageable = gameObject.GetComponent<Damageable>();
		
		if (damageable == null) {
			StopDamaging();
			return;
		}
		
		damageable.listeners += OnEntityDeath;
	}
	
	void OnDestroy() {
		if (damageable != null) {
			damageable.listeners -= OnEntityDeath;
		}	
	}
	
	// Update is called once per frame
	void Update () {
		currentTime += InGameTime.deltaTime;
		currentDuration += InGameTime.deltaTime;
		if(currentTime >= timeBetweenHits) {
			DealDamage();
			// Resetting to 0 drops any overshoot past the interval, so gaps between hits can run
			// slightly long.
			currentTime = 0;
		}
		if(currentDuration >= duration) {
			StopDamaging();
		}
	}
	
	void StopDamaging () {
		Destroy(this);
	}
	
	void DealDamage() {
		if(damageable == null) {
			return;
		}
		
		damageable.ReceiveDamage(damages, null, teamID, transform);
	}
	
	void OnEntityDeath(Damageable _damageable) {
		StopDamaging();
	}
}

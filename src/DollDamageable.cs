using UnityEngine;

/// <summary>
/// A Damageable whose health is put back to initialHealth every frame after Update, so it never
/// stays damaged.
/// </summary>
public class DollDamageable : Damageable {
	public bool isDead {
		get {
			return health <= 0;
		}
	}
	
	// Update is called once per frame
	void LateUpdate () {
		// Runs in LateUpdate so isDead can still be read during the same frame as the hit.
		health = initialHealth;
	}
}

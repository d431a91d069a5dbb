/*
 * Pauses in-game time briefly whenever the linked damageable reports damage. Where the amount
 * falls within damageRange picks the matching point in stopTimeRange, so larger hits pause longer.
 */
using UnityEngine;

public class StopTimeOnDamage : MonoBehaviour {
	[SerializeField] protected Damageable damageable;
	[SerializeField] protected GARNOVO.NumericPair damageRange = new GARNOVO.NumericPair(1, 50);
	[SerializeField] protected GARNOVO.NumericPair stopTimeRange = new GARNOVO.NumericPair(0.025f, 0.05f);
	
	void Start () {
		if (damageable != null) {
			damageable.listenersDamage += OnEntityDamaged;
		}
	}
	
	/// <summary>
	/// Reset runs when the component is added or reset in the editor, and picks the nearest
	/// Damageable on this object or its parents.
	/// </summary>
	void Reset() {
		if (damageable == null) {
			damageable = GetComponentInParent<Damageable>();
		}
	}
	
	void OnDestroy () {
		if (damageable != null) {
			damageable.listenersDamage -= OnEntityDamaged;
		}
	}
	
	protected void OnEntityDamaged(Damageable damaged, int amount, Vector3 position, Vector3 damageDirection) {
		float amountFactor = damageRange.InverseLerp(amount);
		float interpolatedStopTime = stopTimeRange.Lerp(amountFactor);
		
		InGameTime.AddStopTime(interpolatedStopTime);
	}
	
}

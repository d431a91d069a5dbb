using UnityEngine;

/// <summary>
/// Add a force when a damage is received. Useful for 2D platformers. The force added is ADDITIVE and will be not automatically reset. You will have to remove it!
/// </summary>
public class AddForceOnDamage : MonoBehaviour {

	/// <summary>
	/// Which damageable to listen to
	/// </summary>
	public Damageable damageable;

	/// <summary>
	/// Which rigidbody it should apply the force
	/// </summary>
	public Rigidbody2D rigidbody;

	/// <summary>
	/// From which damage we are allowed to earn this
	/// </summary>
	public int minDamageReceived = 1;

	/// <summary>
	/// From which damage we should apply full maxForce
	/// </summary>
	public int maxDamageReceived = 20;

	/// <summary>
	/// Inverse of the damage range between min and max damage
	/// </summary>
	
	protected float invDamageRange = 1;

    /// <summary>
    /// The maximum amount of force we apply to our target object
    /// </summary>
    public float maxForce = 5;


	// Use this for initialization
	void Start () {

		if(damageable == null){
			damageable = GetComponent<Damageable>();

		}

		if(damageable != null){
			damageable.listenersDamage += OnEntityDamaged;
		}

		// With the defaults this is 1/19. Min and max must differ.
		invDamageRange = 1f / Mathf.Abs(maxDamageReceived - minDamageReceived);
	}

	/// <summary>
	/// Unsubscribes so the damageable stops calling a destroyed component.
	/// </summary>
	private void OnDestroy(){
		if(damageable != null){
			damageable.listenersDamage -= OnEntityDamaged;
		}
	}

	/// <summary>
	/// Damage 10 with the defaults gives t = 9/19 and a force of about 2.4. Lerp clamps, so damage
	/// from 20 up gives the full maxForce. The impulse pushes opposite to damageDirection at the
	/// hit point, which can also add spin.
	/// </summary>
	protected void OnEntityDamaged(Damageable damaged, int amount, Vector3 position, Vector3 damageDirection)
	{
		// Damage below the minimum is ignored. Damage equal to the minimum gives zero force.
		if(amount < minDamageReceived || rigidbody == null){
			return;
		}

		// Lerp for a fancy soft-limited force
		float lerpValue = Mathf.Lerp(0, maxForce, invDamageRange * (amount - minDamageReceived));

		//Apply our current force
		rigidbody.AddForceAtPosition( -damageDirection.normalized * lerpValue, position, ForceMode2D.Impulse);
		
	}
}

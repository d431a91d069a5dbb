/*
 * Ejected casing driven by a Rigidbody2D. A shot pushes it back against the firing direction, adds
 * a random upward lift and a random spin, a collision plays its sound event, and Update only
 * counts lifetime until it runs out.
 */
using UnityEngine;

using GARNOVO.FMODExtensions;

using FMODUnity;

[RequireComponent(typeof(Rigidbody2D))]
public class BulletShell : Projectile
{
	[SerializeField]
	protected FMODEventWrapper collisionEvent = null;

	protected Rigidbody2D	rigidbody;
	[SerializeField]
	protected float			forceFactor = 1.0f;

	/*/////////////////
	#region Unity methods
	/////////////*/
	
	protected override void Awake()
	{
		base.Awake();
        if(rigidbody == null) { rigidbody = GetComponent<Rigidbody2D>(); }

		collisionEvent.Initialize(this.transform);
	}

	public override void Dispose()
	{
		if(rigidbody != null)
		{
			// Stopping the body on Dispose leaves it at rest before the base disposal runs.
			rigidbody.velocity = Vector2.zero;
		}

		base.Dispose();
	}

	/// <summary>
	/// Does not call the base Update, so only the lifetime advances here and all motion comes from
	/// the rigidbody.
	/// </summary>
	protected override void Update()
	{
        // Avança no tempo de vida da bala
        currentLifeTime += InGameTime.deltaTime;

        if (currentLifeTime > lifeTime && lifeTime >= 0)
		{
			LifeTimeOver();
		}
	}
	
	/*/////////////////
	#endregion
	/////////////*/

	/*/////////////////
	#region Methods
	/////////////*/
	
	public override void Shot(Vector3 direction_, float speed_, Transform shooter_,Damageable target)
	{
		base.Shot(direction_, speed_, shooter_, target);

		rigidbody.AddForce((Vector2)(forceFactor*ShellDirectionForShot(direction_)), ForceMode2D.Force);
		rigidbody.AddTorque(Random.value, ForceMode2D.Force);
	}
	
	public static Vector3 ShellDirectionForShot(Vector3 shootDirection)
	{
		// Example: shooting along (1,0,0) with Random.value 0.5 gives (-1,0.75,0); the upward part
		// ranges from 0 to 1.5.
		return -shootDirection + Random.value*1.5f*Vector3.up;
	}
	
	/*/////////////////
	#endregion
	/////////////*/

	/*/////////////////
	#region Delegates
	/////////////*/

	private void OnCollisionEnter2D(Collision2D collision)
	{
		if(collisionEvent != null) { collisionEvent.Start(false); }
	}

	/*/////////////////
	#endregion
	/////////////*/
}

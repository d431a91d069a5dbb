/*
 * A shell that can move itself along its shot direction each frame instead of leaving that to
 * physics, checks collisions, and then ages out like its base.
 */
using UnityEngine;

public class BulletDamagingShell : BulletShell
{
	/*/////////////////
	#region Properties
	/////////////*/

	[Tooltip("True to move as a projectile, false to let it free to the rigidbody")]
	[SerializeField]
	protected bool simulateMovement = false;


	/*/////////////////
	#endregion
	/////////////*/

	/*/////////////////
	#region Unity methods
	/////////////*/

	
	protected override void Update()
	{
		if(simulateMovement)
		{
			transform.position += direction*currentSpeed*InGameTime.deltaTime;
		}

		CheckCollisions();
        lastPosition = transform.position;

        // Avança no tempo de vida da bala
        currentLifeTime += InGameTime.deltaTime;

        // A negative lifeTime means the shell never expires here.
        if (currentLifeTime > lifeTime && lifeTime >= 0)
		{
			LifeTimeOver();
		}
	}

	/*/////////////////
	#endregion
	/////////////*/
}

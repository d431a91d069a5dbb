/*
 * Lets the body it is attached to kick grenades it collides with. The kick needs both rigidbodies
 * and a speed of at least minVelocityToKick toward the grenade. It pushes the grenade horizontally
 * away from the contact point and assigns this player's team.
 */
using UnityEngine;

using GARNOVO.Math;

public class KickGrenade : MonoBehaviour
{
	protected PlayerActionManager actionManager;

	public float kickFactor = 2f;
	public float minVelocityToKick = 2f;

	protected ContactPoint2D[] contactPoints = new ContactPoint2D[1];

	// Start is called before the first frame update
	void Start()
	{
		actionManager = GetComponent<PlayerActionManager>();
	}

	private void OnCollisionEnter2D(Collision2D collision)
	{
		int totalContacts = collision.GetContacts(contactPoints);
		if (totalContacts > 0)
		{
			Kick(collision.gameObject.GetComponent<Grenade>(), contactPoints[0].point);
		}
	}

	protected virtual void Kick(Grenade grenade, Vector2 from)
	{
		if (grenade == null || grenade.GetComponent<Rigidbody2D>() == null || GetComponent<Rigidbody2D>() == null)
			return;

		Vector2 direction = GetComponent<Rigidbody2D>().velocity;

		if (direction.magnitude < minVelocityToKick)
			return;

		// A dot product above 0.3 means the grenade lies within about 72° of the movement
		// direction.
		if (Vector2.Dot(direction.normalized, (grenade.transform.position - transform.position).normalized) <= 0.3f)
			return;

		Vector2 dir = (Vector2)grenade.transform.position - from;
		dir.y = 0f;

		if(actionManager != null)
		{
			grenade.attackingTeam = actionManager.army.teamID;

			if(actionManager.userInput != null)
			{
				// Holding down adds lift: input y of −1 adds 0.5 upward before normalizing.
				dir += Vector2.up * -actionManager.userInput.directionalInput.y * 0.5f;
			}
		}

		grenade.GetComponent<Rigidbody2D>().AddForceAtPosition(dir.normalized * kickFactor, from, ForceMode2D.Impulse);
	}
}

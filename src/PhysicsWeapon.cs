using UnityEngine;

/// <summary>
/// Weapon that only damages when it collides with something.
/// Useful in case of acid pools or something similar.
/// </summary>
public class PhysicsWeapon : Weapon
{
	void OnTriggerEnter (Collider collider)
	{
		// Ignores colliders with the same root, so the weapon never hits its owner.
		if (collider.transform.root == transform.root)
		{
			return;
		}

		// Reset before each trigger hit so every entry can attack.
		RestoreStatus();

		Attack(0f, collider.GetComponent<Damageable>());
	}

	void OnTriggerEnter2D (Collider2D collider)
	{
		if (collider.transform.root == transform.root)
		{
			return;
		}

		RestoreStatus();

		Attack(0f, collider.GetComponent<Damageable>());
	}
}

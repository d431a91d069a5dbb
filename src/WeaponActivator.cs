/*
 * Lets other components fire an uncharged, untargeted attack on the assigned weapon.
 */
using UnityEngine;

public class WeaponActivator : MonoBehaviour {

	public Weapon weapon;

	public void ActivateWeapon() {
		weapon.Attack();
	}
}

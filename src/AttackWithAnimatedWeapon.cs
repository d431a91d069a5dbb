using UnityEngine;

/// <summary>
/// Relays an animation event to the weapon.
/// </summary>
public class AttackWithAnimatedWeapon:MonoBehaviour
{
	public Weapon weapon;
	
	/// <summary>
    /// Event to assign to some animator event on the attack sprite.
    /// </summary>
	public void Attack()
    {
        if (weapon == null) { return; }
		weapon.EnableAttackWithAnimation();
	}
}

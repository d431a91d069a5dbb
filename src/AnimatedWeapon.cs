/*
 * A Weapon subclass that declares no members, so it behaves exactly like its base.
 */
using UnityEngine;

public class AnimatedWeapon:Weapon
{
}

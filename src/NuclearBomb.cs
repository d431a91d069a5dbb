/*
 * A projectile whose lifetime expiry defers to the base behaviour.
 */
using UnityEngine;

public class NuclearBomb : Projectile
{
	protected override void LifeTimeOver()
	{
		base.LifeTimeOver();
	}
}

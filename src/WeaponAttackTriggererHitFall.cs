/*
 * Fires the weapon from a PlayerMoveController's hit-fall events. While falling it runs a
 * continuous attack if attackOnFall is set. On landing it makes one charged attack if
 * attackOnLanding is set, and otherwise it switches the weapon off.
 */
using UnityEngine;

public class WeaponAttackTriggererHitFall : WeaponAttackTriggerer 
{
	[SerializeField] protected bool attackOnFall;
	[SerializeField] protected bool attackOnLanding = true;

	public PlayerMoveController moveController { get; set; }

	protected override void Start () 
	{
		base.Start();

		if (moveController == null)
			moveController = transform.root.GetComponentInChildren<PlayerMoveController>();

		if (moveController != null)
		{
			// Removing before adding keeps a single subscription when OnEnable, which runs before
			// Start, already subscribed a controller set from outside.
			moveController.hitFallingListeners -= OnHitFallLanded;
			moveController.hitFallingListeners += OnHitFallLanded;
		}
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		if (moveController != null)
			moveController.hitFallingListeners += OnHitFallLanded;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		if (moveController != null)
			moveController.hitFallingListeners -= OnHitFallLanded;
	}

	protected void OnHitFallLanded(PlayerMoveController moveController, bool justLanded)
	{
		if (weapon == null)
			return;

		if (justLanded)
		{
			if (attackOnLanding)
			{
				weapon.enabled = true;

				float maxTime = weapon.timeToCharge;
				// Charge is the fall time as a share of the weapon's full charge time: a 0.5 s
				// fall with timeToCharge 2 gives 0.25, and a zero charge time gives 0.
				float chargeTime = maxTime > 0 ? moveController.hitFallTime / maxTime : 0f ;

				Attack(chargeTime);
			}
			else
			{
				weapon.enabled = false;
				weapon.StopAttack();
			}
		}
		else
		{
			if (attackOnFall)
			{
				bool shouldAttack = true;
				float chargeTime = weapon.chargeTime;

				if (triggererDelegate != null)
				{
					shouldAttack = triggererDelegate.OnWeaponWillAttack(this, weapon, null, ref chargeTime);
				}

				if (!shouldAttack)
					return;

				weapon.chargeTime = chargeTime;
				weapon.enabled = true;
				weapon.AttackContinuous();
			}
		}
	}
}

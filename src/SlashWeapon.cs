/*
 * Attacks by casting a circle from the muzzle both forward and backward over rangeDistance,
 * damaging and pushing back each opposing Damageable until an obstacle is reached. Each cast sets
 * currentHitPosition before DealDamage reads it. DealDamage builds a fresh damages array per
 * target and restores the weapon's own damages afterwards.
 */
using UnityEngine;
using GARNOVO.Math;

public class SlashWeapon : RangedWeapon
{
	public LayerMask obstaclesLayerMask;
	public LayerMask entitiesLayerMask;
	public Transform weaponMuzzle;

	public float radius = 0.2f;

	protected Vector3 currentDamageDirection;
	protected Vector3 currentHitPosition;

	[Tooltip("Used to put enemies back when hit")]
	[SerializeField]
	protected float repelFactor = 1f;

	protected override void Shot(float chargedRatio)
	{
		currentDamageDirection = transform.right;
		var currentDamagePosition = transform.position;
		if (weaponMuzzle != null)
		{
			currentDamageDirection = weaponMuzzle.right;
			currentDamagePosition = weaponMuzzle.position;
		}
		Shot(chargeRatio, currentDamagePosition, currentDamageDirection);
		Shot(chargeRatio, currentDamagePosition, -currentDamageDirection);
		chargeTime = 0f;
	}

	public override void AimAtTarget(Vector3 position)
	{
		weaponMuzzle.TransformLookAt(position, Constants.V3_FORWARD);
	}

	protected void Shot(float chargedRatio, Vector3 position, Vector3 direction)
	{
		// Only an exact ratio of 1 counts as charged, which multiplies the repel impulse by 5:
		// with repelFactor 1, a push along (1,0) becomes (5,0).
		bool charged = chargedRatio == 1f;

		RaycastHit2D[] results = Physics2D.CircleCastAll(position, radius, direction, rangeDistance, entitiesLayerMask.value | obstaclesLayerMask);

		Vector3 repelForce = direction * repelFactor * (charged ? 5 : 1);
		for (int i = 0; i < results.Length; i++)
		{
			RaycastHit2D hit = results[i];
			Transform hitTransform = hit.transform;
			// Anything under the weapon's own root hierarchy is ignored.
			if(hitTransform.root == transform.root)
			{
				continue;
			}

			//Check if it containes an obstacleLayer to break the attach
			if (obstaclesLayerMask.ContainsObject(hitTransform.gameObject))
			{
				// Stops at the first obstacle in result order, so later targets stay unhit.
				break;
			}

			// Targets overlapping the muzzle are already hit by the forward cast.
			if (hit.distance == 0f && direction != currentDamageDirection)
			{
				continue;
			}

			currentHitPosition = hit.point;

			Damageable damageable = hitTransform.GetComponent<Damageable>();
			if (damageable != null)
			{
				if (damageable.teamID != teamID || allowFriendlyFire)
				{
					DealDamage(damageable, charged);

					var rb = hitTransform.GetComponent<Rigidbody2D>();
					if (rb != null)
					{
						rb.AddForce(repelForce, ForceMode2D.Impulse);
					}
				}
			}
		}
	}

	//To account the charged shot to apply charged effects
	protected override void DealDamage(Damageable damageable, bool charged)
	{
		if (damageable == null)
		{
			return;
		}

		Damage[] damages = null;
		TransferDamages(damageable, ref damages, charged, forceCopyDamages);
		WeaponWillDamage(damageable, ref damages);
		// currentDamageDirection holds the forward direction from Shot, so targets of the backward
		// cast also receive the forward direction.
		int amount = damageable.ReceiveDamage(damages, additionalDamages, teamID, currentHitPosition, currentDamageDirection, attacker, 1f);

		NotifyDamage(amount, damageable);

		RestoreDamages(ref this.damages);
	}
}

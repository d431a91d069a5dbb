/*
 * Turns an incoming projectile back along the reverse of its damage direction at a scaled speed,
 * optionally hands it to the victim's team, and returns the whole pending amount, as the base
 * reactor does for a matching type. lastProjectile is cleared in LateUpdate and OnEnable, so one
 * projectile is sent back at most once per frame.
 */
using UnityEngine;

public class DR_DeflectProjectiles : DamageReactor {
	public float speedFactor = 0.5f;
	[Tooltip("True to count as if the deflection was from victim's team, and can damage other entities")]
	public bool changeTeam = true;
	protected Projectile lastProjectile;
	
	protected void OnEnable() {
		lastProjectile = null;
	}
	
	public override int ReactToDamageFromProjectile(Damage damage, Damageable damageable, int amountPending, Vector3 position, Vector3 damageDirection, float damageFactor, Projectile projectile) {
		
		if (!enabled || projectile == null) {
			return 0;
		}
		
		if (projectile == lastProjectile) {
			return amountPending;
		}
		
		lastProjectile = projectile;
		
		projectile.ModifyCurrentHits(projectile.currentHitsBeforeDestruction + 1);
		projectile.lastPosition = position;
		if (changeTeam) {
			projectile.attackingTeam = damageable.teamID;
		}
		
		Transform shooter = projectile.shooter;
		Damageable shooterDamageable = null;
		
		if (shooter != null) {
			shooterDamageable = shooter.GetComponent<Damageable>();
		}
		
		projectile.Shot(-damageDirection, projectile.currentSpeed * speedFactor, damageable.transform, shooterDamageable);
		
		return amountPending;
	}
	
	//Reset for the next
	protected void LateUpdate() {
		lastProjectile = null;
	}
}

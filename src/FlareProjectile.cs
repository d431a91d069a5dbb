/*
 * An explosive projectile that first sticks to what it hits and explodes secondsToExplode later.
 * StickToVictim moves the state from Shot to Stuck, and DestroyOnImpact moves it to Exploding.
 * DestroyOnImpact ignores impacts while the state is still Shot or already Exploding, so a first
 * hit only sticks. While stuck to a Damageable, the flare listens for that victim's death and then
 * detaches and explodes early. Being disabled while stuck does the same.
 */
using UnityEngine;

public class FlareProjectile : ExplosiveProjectile {

	public enum State {
		Shot,      // Before impact
		Stuck,     // After victim impact
		Exploding, // After self-impact
	}
	protected State state;

	[Tooltip("Seconds that need to pass after collision, to explode")]
	public float secondsToExplode = 3f;

	protected Rigidbody2D hitRigidbody;
	protected Damageable mHitDamageable;
	public Damageable hitDamageable {
		get {
			return mHitDamageable;
		}
		// Moves the death listener from the old victim to the new one, so only the current victim
		// can trigger an early release.
		protected set {
			if (mHitDamageable == value)
				return;
			if (mHitDamageable != null) {
				mHitDamageable.listeners -= OnVictimDead;
			}
			mHitDamageable = value;
			if (mHitDamageable != null) {
				mHitDamageable.listeners += OnVictimDead;
			}
		}
	}

	protected override void OnEnable()  {
		base.OnEnable();

		state = State.Shot;
	}

	void OnDisable() {
		hitDamageable = null;

		if (state == State.Stuck)
			ReleaseVictim();
	}

	public override void Shot (Vector3 direction_, float speed_, Transform shooter_, Damageable target) {
		// Unparents first so a flare that was stuck to something flies free when shot again.
		transform.parent = null;
		base.Shot (direction_, speed_, shooter_, target);
	}

	protected override void OnEntityHit(Transform other, Vector3 impactPosition, Vector3 impactNormal) {
		Damageable isDamageable = other.GetComponent<Damageable>();
		if (isDamageable != null) {
			// Teammates are skipped unless friendly fire is allowed, and dead targets are always
			// skipped.
			if ((isDamageable.teamID == attackingTeam && !allowFriendlyFire) || isDamageable.isDead)
				return;

			// With multiple hits allowed, each Damageable is only affected once.
			if (hitsBeforeDestruction > 1 && hitDamageables.Contains(isDamageable))
				return;

			if (state == State.Shot) {
				if (animator != null)
					animator.SetTrigger(HashedParameters.TR_IMPACT);
				StickToVictim(other, impactPosition, impactNormal, isDamageable);
			}
			else if (state == State.Exploding) {
				// Once exploding, each Damageable in range reached through the base explosion loop
				// is damaged with HitTarget.
				HitTarget(isDamageable, impactPosition, impactNormal);
			}
		} else if (state == State.Shot) {
			if (animator != null)
				animator.SetTrigger(HashedParameters.TR_IMPACT);
			StickToVictim(other, impactPosition, impactNormal, null);
		}
		currentHitsBeforeDestruction = 0;
	}

	protected override void DestroyOnImpact(Vector3 impactPosition, Vector3 impactNormal) {
		if (state == State.Shot || state == State.Exploding)
			return;

		state = State.Exploding;		
		base.DestroyOnImpact(impactPosition, impactNormal);
	}


	protected void OnVictimDead(Damageable damageable) {
		ReleaseVictim();
	}

	protected void StickToVictim(Transform other, Vector3 impactPosition, Vector3 impactNormal, Damageable damageable) {
		// If we hit a projectile, skip this sticking
		if (other.GetComponent<Projectile>() != null) {
			state = State.Stuck;
			LifeTimeOver();
			return;
		}
		hitEvent.Start(false);
		hitDamageable = damageable;
		this.transform.position = impactPosition;
		// Turns the flare's right axis into the surface it hit.
		this.transform.right = -impactNormal;
		this.currentSpeed = 0f;
		this.transform.parent = other;
		// Restarting the lifetime at secondsToExplode turns the lifetime countdown into the fuse.
		this.currentLifeTime = 0f;
		this.lifeTime = secondsToExplode;
		state = State.Stuck;
	}

	protected void ReleaseVictim() {
		hitDamageable = null;
		// Reparenting is skipped when the parent is inactive, as when the victim is being
		// deactivated.
		if (this.transform.parent != null && this.transform.parent.gameObject.activeInHierarchy) {
			this.transform.parent = null;
		}
		LifeTimeOver();
	}
}

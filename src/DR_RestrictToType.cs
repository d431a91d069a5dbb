/*
 * Lets matching hits through only until a running total reaches amountAllowed, counting raw damage
 * times damageFactor; after that every hit returns 0. Attaching resets the total and shows the
 * effect object. Particle start size shrinks as the total rises, and crossing the limit hides the
 * effect and emits one larger, faster burst.
 */
using UnityEngine;

public class DR_RestrictToType : DamageReactor {
	public int amountAllowed = 1;
    public GameObject effectParent;
    protected ParticleSystem effectParticles;
    protected float initialParticleSize;

    protected int currentAmount;
	
	public override void AttachReactorToDamageable(Damageable damageable_) {
		base.AttachReactorToDamageable(damageable_);
		
		currentAmount = 0;

        if (effectParent != null) {
            effectParent.SetActive(true);
        }

        if (effectParticles != null) {
            initialParticleSize = effectParticles.startSize;
        }
    }
	
	public override int ReactToDamage(Damage damage, Damageable damageable_, int amountPending, Vector3 position, Vector3 damageDirection, float damageFactor) {
		
		if (currentAmount >= amountAllowed) {
			return 0;
		}
		
		if (damage.type == defenseType || damage.type == DamageType.Everything || defenseType == DamageType.Everything) {
			//Calculate how much we let pass
			int result = amountAllowed - currentAmount;
			
			// FloorToInt drops fractions: amount 3 with factor 0.5 adds 1 to the total.
			currentAmount += Mathf.FloorToInt(damage.amount * damageFactor);
			
			if (currentAmount >= amountAllowed) {
				if (effectParent != null) {
					effectParent.SetActive(false);
				}

                if (effectParticles != null) {
                    float previousStartSpeed = effectParticles.startSpeed;
                    float previousLifetime = effectParticles.startLifetime;
                    Color previousColor = effectParticles.startColor;

                    // These settings change only for this burst of 50 and are restored right
                    // after, so later particles use the normal values.
                    effectParticles.startSpeed *= 8f;
                    effectParticles.startColor = previousColor * 1.5f;
                    effectParticles.startLifetime = previousLifetime * 0.4f;
                    effectParticles.startSize = initialParticleSize * 3;
                    effectParticles.Emit(50);

                    effectParticles.startSpeed = previousStartSpeed;
                    effectParticles.startColor = previousColor;
                    effectParticles.startSize = initialParticleSize;
                    effectParticles.startLifetime = previousLifetime;
                }
			} else {
                // With amountAllowed 4 and a total of 1, factor is 0.75, so particles start at
                // three quarters of their initial size.
                float factor = 1 - ((float)currentAmount / (float)amountAllowed);

                if (effectParticles != null) {
                    effectParticles.startSize = initialParticleSize * factor;
                }
            }
			
			return Mathf.Min(result, amountPending);
		}
		
		return amountPending;
	}	
}

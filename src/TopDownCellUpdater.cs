/*
 * Turns a cell's health into an animator value and reports its total damage to the city decorator.
 * It listens to the cell's Damageable for damage and death, computes the fraction of health lost
 * and writes it to the F_Health float, with 1.1 marking a destroyed cell. LoadDamage restores
 * saved damage, either by lowering the current health or by forcing death.
 */
using UnityEngine;

public class TopDownCellUpdater : MonoBehaviour
{
	public TopDownCell cell;
	public Animator animator;
	protected float healthLostProportion;
	public static int hashed_F_healthProportion = Animator.StringToHash("F_Health");

	[SerializeField]
	protected Damageable damageable;

	void Awake()
	{
		if (damageable != null)
		{
			damageable.listenersDamage += OnCellDamaged;
			damageable.listeners += OnCellDead;
		}
	}

	void OnDestroy()
	{
		if (damageable != null)
		{
			damageable.listenersDamage -= OnCellDamaged;
			damageable.listeners -= OnCellDead;
		}
	}

	protected void OnCellDamaged(Damageable damaged, int amount, Vector3 impactPoint, Vector3 damageDirection)
	{
		int initialHealth = damaged.initialHealth;
		int damageLost = initialHealth - damaged.health;
		CityDecorator.TotalDamageForCell(cell, damageLost);

		// Example: initialHealth 100 and health 40 give 0.6. A full loss becomes 1.1, the same
		// value OnCellDead writes.
		healthLostProportion = Mathf.Clamp01((float)damageLost / (float)initialHealth);
		if (healthLostProportion == 1.0f)
		{
			healthLostProportion = 1.1f;
		}
		UpdateAnimator();
	}

	protected void OnCellDead(Damageable damaged)
	{
		CityDecorator.TotalDamageForCell(cell, damaged.initialHealth);

		healthLostProportion = 1.1f;
		UpdateAnimator();
	}

	public void LoadDamage(int damage)
	{
		if (damage == 0)
		{
			return;
		}

		if (damageable != null)
		{
			int initialHealth = damageable.initialHealth;
			// Saved damage that reaches the initial health kills the cell; smaller amounts only
			// lower its health.
			if (damage >= initialHealth)
			{
				// The forced death is silent, so it is recorded as death through OnCellDead here.
				damageable.listenersDamage -= OnCellDamaged;
				damageable.ForceDeath(damageable.lastAttacker, false);
				OnCellDead(damageable);
			}
			else
			{
				damageable.SetCurrentHealth(initialHealth - damage);
				healthLostProportion = Mathf.Clamp01((float)damage / (float)initialHealth);
				if (healthLostProportion == 1.0f)
				{
					healthLostProportion = 1.1f;
				}
				UpdateAnimator();
			}
		}
	}

	protected void UpdateAnimator()
	{
		// Disabled or inactive animators are skipped.
		if (animator == null || !animator.isActiveAndEnabled)
		{
			return;
		}

		animator.SetFloat(hashed_F_healthProportion, healthLostProportion);
	}
}

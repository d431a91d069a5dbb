/*
 * Fills a slider with a Damageable's health fraction and fires show animations when it takes
 * damage. The damageable setter moves the damage subscription from the old object to the new one,
 * and OnDestroy clears it through the same setter.
 */
using UnityEngine;

public class HealthBar : MonoBehaviour
{
	public static int hashed_TR_Show = Animator.StringToHash("TR_Show");

	public static int hashed_TR_Increase = Animator.StringToHash("TR_Increase");

	[SerializeField]
	protected Damageable mDamageable;

	[SerializeField]
	protected UISliderWrapper slider;

	[SerializeField]
	protected Animator healthBarAnimator;

	public Damageable damageable
	{
		get
		{
			return mDamageable;
		}
		set
		{
			if (!(mDamageable == value))
			{
				if (mDamageable != null)
				{
					mDamageable.listenersDamage -= OnEntityDamaged;
				}
				mDamageable = value;
				if (mDamageable != null)
				{
					mDamageable.listenersDamage += OnEntityDamaged;
				}
			}
		}
	}

	private void Start()
	{
		Damageable damageable = this.damageable;
		// A value assigned in the inspector never passed through the setter. Clearing and
		// reassigning it makes the setter add the damage listener.
		this.damageable = null;
		this.damageable = damageable;
		if (this.damageable != null)
		{
			UpdateSliders(this.damageable.health, this.damageable.initialHealth);
		}
	}

	private void OnDestroy()
	{
		damageable = null;
	}

	protected void OnEntityDamaged(Damageable damaged, int amount, Vector3 impactPoint, Vector3 damageDirection)
	{
		if (amount != 0)
		{
			UpdateWithHealth(damaged.health, damaged.initialHealth, amount);
		}
	}

	public void UpdateWithHealth(int current, int initial, int delta)
	{
		UpdateSliders(current, initial);
		if (healthBarAnimator != null && healthBarAnimator.isActiveAndEnabled)
		{
			healthBarAnimator.SetTrigger(hashed_TR_Show);
			// A negative amount also fires TR_Increase on top of TR_Show.
			if (delta < 0)
			{
				healthBarAnimator.SetTrigger(hashed_TR_Increase);
			}
		}
	}

	public void UpdateSliders(float health, float initialHealth)
	{
		if (slider != null)
		{
			// For example, 30 health out of 120 sets the slider to 0.25.
			slider.value = health / initialHealth;
		}
	}
}

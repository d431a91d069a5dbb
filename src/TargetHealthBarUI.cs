/*
 * Binds to one Damageable and shows its health as a slider ratio and as labels, and destroys
 * itself on death when destroyOnTargetDead is set. The damageable setter moves the damage and
 * death subscriptions, pushes the target to the animator, writes the initial health and refreshes
 * the UI. Start and OnEnable rebind the serialized damageable through that setter.
 */
using UnityEngine;
using UnityEngine.UI;

public class TargetHealthBarUI : MonoBehaviour
{
	public UISlider slider;

	public UILabel healthLabel;
	public UILabel initialHealthLabel;

	public UILabel nameLabel;

	public DamageableAnimator damageableAnimator;

	public bool destroyOnTargetDead = true;

	[SerializeField]
	protected Damageable mDamageable;

	#region Properties

	public Damageable damageable {
		get {
			return mDamageable;
		}
		set {
			// Assigning the same value does nothing. That is why Start and OnEnable clear the
			// field first.
			if (mDamageable == value) {
				return;
			}

			if (mDamageable != null) {
				mDamageable.listenersDamage -= OnEntityDamaged;
				mDamageable.listeners -= OnEntityDead;
			}

			mDamageable = value;

			if (mDamageable != null) {
				if (damageableAnimator != null) {
					damageableAnimator.damageable = mDamageable;
				}

				if (initialHealthLabel != null) {
					initialHealthLabel.text = damageable.initialHealth.ToString();
				}

				UpdateUI();

				mDamageable.listenersDamage += OnEntityDamaged;
				mDamageable.listeners += OnEntityDead;
			}
		}
	}

	#endregion // Properties

	private void Start()
	{
		// Setting null and then restoring forces the setter to run fully for the serialized
		// damageable. Because it unsubscribes before resubscribing, running this in both OnEnable
		// and Start does not add the handlers twice.
		Damageable initialDamageable = damageable;
		damageable = null;
		damageable = initialDamageable;
	}

	private void OnEnable()
	{
		Damageable initialDamageable = damageable;
		damageable = null;
		damageable = initialDamageable;
	}

	private void OnDestroy()
	{
		// Clearing through the setter removes both listeners from the damageable.
		damageable = null;
	}

	protected void OnEntityDamaged(Damageable damaged, int amount, Vector3 impactPoint, Vector3 damageDirection)
	{
		UpdateUI();
	}

	protected void OnEntityDead(Damageable damaged)
	{
		if (destroyOnTargetDead) {
			Destroy(gameObject);
		}
	}

	public void SetTarget(Damageable damageable_, string name)
	{
		damageable = damageable_;

		if (nameLabel != null) {
			nameLabel.text = name;
		}
	}

	public void UpdateUI()
	{
		if (damageable == null) {
			return;
		}

		if (slider != null)
		{
			// The slider shows health over initial health. For example, 30 of 120 gives 0.25.
			slider.value = (float)damageable.health / (float)damageable.initialHealth;
		}

		if (healthLabel != null)
		{
			healthLabel.text = damageable.health.ToString();
		}
	}
}

using UnityEngine;

//Assigned to the turret. Makes the weapon aim at its current target,
//either continuously or right before each attack.

public class AutoAimAtTarget : MonoBehaviour
{
	[SerializeField]
	protected Weapon weapon = null;
	public Weapon currentWeapon
	{
		get { return this.weapon; }
		set
		{
			// Moves the attack subscription to the new weapon; setting null in OnDestroy
			// unsubscribes.
			if (this.weapon == value) { return; }

			if (this.weapon != null)
			{
				this.weapon.attackListeners -= OnWeaponWillAttack;
			}

			this.weapon = value;

			if(this.weapon!=null)
			{
				this.weapon.attackListeners += OnWeaponWillAttack;
			}
		}
	}
	[SerializeField]
	protected bool aimContinuously = false;

	void Start()
	{
		if (weapon != null)
		{
			weapon.attackListeners += OnWeaponWillAttack;
		}

		// Without continuous aiming Update is off and aiming happens only just before each attack.
		this.enabled = aimContinuously;
	}

	void OnDestroy()
	{
		currentWeapon = null;
	}

	void Update()
	{
		weapon.AimAtCurrentTarget();
	}

	private void OnWeaponWillAttack(Weapon weapon_, float chargedRatio)
	{

		weapon.AimAtCurrentTarget();
	}
}

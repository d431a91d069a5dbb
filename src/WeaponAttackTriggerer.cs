/*
 * Drives a Weapon from outside. It aims a child transform at a quantized angle from stick input
 * and fires through an optional delegate that may veto the attack or adjust the charge. It also
 * relays the weapon's depletion and reload events to its own listeners. Subclasses decide when
 * Attack is called, and OnEnable caches the step size that UpdateAngle reads.
 */
using UnityEngine;

public class WeaponAttackTriggerer : MonoBehaviour 
{
	public bool continuous;
	protected bool mAttackingContinuously;
	public bool attackingContinuously => mAttackingContinuously;

	public bool chargeShot;
	protected float currentChargeTime;

	public Weapon weapon;

	[Tooltip("This transform will be rotated to aim. Usually, it is not the weapon, but a child of it")] 
	[SerializeField] protected Transform weaponTransform;

	public delegate void WeaponTriggererEvent(WeaponAttackTriggerer triggerer);
	public WeaponTriggererEvent weaponUsedListeners;
	public WeaponTriggererEvent weaponReloadedListeners;

	protected bool mCanAttack = true;
	public virtual bool canAttack
	{ 
		get {return mCanAttack;}
		// OnAttackEnabled runs only on a real change; turning attacks off stops the weapon.
		set { 
			if (mCanAttack == value)
				return;
			
			mCanAttack = value;
			OnAttackEnabled(mCanAttack);
		}
	}

	public Transform rootTransform { get; set; }
	public WeaponTriggererDelegate triggererDelegate;

	public int numberOfPositions = 4;
	/// <summary>
	/// Set in OnEnable and read by UpdateAngle.
	/// </summary>
	protected float invNumberOfPositions = 1f;
	public float minTimeBetweenAttacks = 0.1f;

	protected bool active;

	protected virtual void Start()
	{
		if (rootTransform == null)
			rootTransform = transform.root;

		if (weapon != null)
		{
			weapon.weaponUnloadedListeners += OnWeaponUnloaded;
			if (weapon.clipLoader != null)
			{
				weapon.clipLoader.reloadListeners += OnWeaponReloaded;
			}
		}
	}

	protected virtual void OnEnable()
	{
		active = true;
		
		if (numberOfPositions > 0)
		{
			invNumberOfPositions = 1f/numberOfPositions;
		}
		weapon.chargeTime = 0f;
	}

	protected virtual void OnDisable()
	{
		active = false;
		if (weaponTransform != null)
			weaponTransform.localRotation = transform.rotation;

		weapon.chargeTime = 0f;
		weapon.StopAttack();
	}
	
	protected virtual void OnDestroy()
	{
		if (weapon != null)
		{
			weapon.weaponUnloadedListeners -= OnWeaponUnloaded;
			if (weapon.clipLoader != null)
			{
				weapon.clipLoader.reloadListeners -= OnWeaponReloaded;
			}
		}
	}

	public virtual void CancelAttack()
	{
		weapon.chargeTime = 0f;
	}

	protected virtual void OnAttackEnabled(bool canAttack)
	{
		if (!canAttack)
			weapon.StopAttack();
	}

	protected void OnWeaponReloaded(WeaponClipLoader clipLoader, bool fullReload, int amountReloaded)
	{
		if (weaponReloadedListeners != null)
			weaponReloadedListeners(this);
	}

	protected void OnWeaponUnloaded(Weapon weapon)
	{
		// Only an empty weapon counts as used up: listeners hear of it and any charge is dropped.
		if (weapon.IsDepleted())
		{
			if (weaponUsedListeners != null)
				weaponUsedListeners(this);

			CancelAttack();
		}
	}

	public virtual void UpdateRotation(Vector3 rawMovement, bool resetOrientationIfNoDirection = true)
	{
		Vector3 input = rawMovement;

		Quaternion orientation = Quaternion.identity;

		bool selectNoDirection = Mathf.Approximately(rawMovement.sqrMagnitude, 0f);

		if (selectNoDirection && !resetOrientationIfNoDirection)
			return;

		// With no input the aim falls back to the root's facing, with no mirroring; without a root
		// the angle stays 0.
		if (selectNoDirection)
		{
			if (rootTransform != null)
				input = rootTransform.right;
		}
		else if (input.x < 0f)
		{
			// Leftward input is mirrored by a 180° turn about Y and its x is flipped, so the angle
			// is always worked out in the right half, -90° to 90°.
			orientation = Quaternion.Euler(0f, 180f, 0f);
			input.x = -input.x;
		}
		
		float angle = 0f;

		if (Mathf.Approximately(input.y, 0f))
		{
			if (input.x < 0f)
				angle = 180f;
		}
		else
		{
			angle = Mathf.Atan2(input.y, input.x) * Mathf.Rad2Deg;
		}

		UpdateAngle(angle, orientation);
	}

	public void UpdateAngle(float angle)
	{
		UpdateAngle(angle, transform.rotation);
	}

	protected void UpdateAngle(float angle, Quaternion baseRotation)
	{
		if (numberOfPositions > 0)
		{			
			// Snaps the angle down to steps of 180/numberOfPositions starting at -90; with 4
			// positions, 30° gives (int)(4*120/180)=2 and 2*0.25-0.5=0, so 0°, while 60° gives
			// 45°.
			angle = ((int)(numberOfPositions * (angle+90) * 0.0055555557f) * invNumberOfPositions -0.5f)*180f;
		}

		Quaternion newRotation = baseRotation * Quaternion.AngleAxis(angle, Vector3.forward);
		weaponTransform.rotation = newRotation;
	}

	protected virtual void Attack(float chargeTime = 0f, Damageable target = null)
	{
		bool shouldAttack = true;
		// The delegate can cancel this attack or change chargeTime through the ref argument before
		// the weapon sees it.
		if (triggererDelegate != null)
		{
			shouldAttack = triggererDelegate.OnWeaponWillAttack(this, weapon, target, ref chargeTime);
		}

		if (!shouldAttack)
			return;

		if (!attackingContinuously)
			weapon.Attack(chargeTime, target);
		else
			weapon.AttackContinuous( target);

		// A charge-shot triggerer records when the shot went off.
		if (chargeShot)
			currentChargeTime = InGameTime.time;
	}
}

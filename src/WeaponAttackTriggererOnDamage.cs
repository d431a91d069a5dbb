/*
 * Counterattacks whoever last hurt the owning Damageable, with the weapon's single damage entry
 * set to the damage received scaled by the return ratio.
 */
using UnityEngine;

public class WeaponAttackTriggererOnDamage : WeaponAttackTriggerer 
{
	[SerializeField] protected bool attackOnlyOnPositiveDamage = true;
	[Tooltip("How much damage is returned to the offending entity")]
	[SerializeField] protected float returnRatio = 1.5f;

	public Damageable playerDamageable {get; set;}
	
	public float damageReturnRatio 
	{
		get {return returnRatio;}
		set {returnRatio = value;}
	}

	protected override void Start () 
	{
		base.Start();

		if (playerDamageable == null)
		{
			if (playerDamageable == null)
			{
				playerDamageable = transform.root.GetComponentInChildren<Damageable>();
			}
		}

		if (playerDamageable != null)
		{
			// Removing first keeps a single subscription if OnEnable, which runs before Start,
			// already added one.
			playerDamageable.listenersDamage -= OnPlayerDamaged;
			playerDamageable.listenersDamage += OnPlayerDamaged;
		}
	}
	
	protected override void OnEnable()
	{
		base.OnEnable();

		if (playerDamageable != null)
		{			
			playerDamageable.listenersDamage += OnPlayerDamaged;
		}

		if (weapon != null)
		{
			// Each enable replaces the weapon's damage list with one fresh entry, the one
			// OnPlayerDamaged writes to.
			weapon.damages = new Damage[1];
			weapon.damages[0] = new Damage();
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		if (playerDamageable != null)
		{
			playerDamageable.listenersDamage -= OnPlayerDamaged;
		}
	}

	void OnPlayerDamaged(Damageable damaged, int amount, Vector3 impactPoint, Vector3 damageDirection)
	{
		if (amount <= 0 && attackOnlyOnPositiveDamage)
			return;

		if (weapon != null)
		{
			// Mathf.RoundToInt rounds halves to even: 10 damage at 1.5 returns 15, and 3 damage
			// returns 4 (from 4.5).
			weapon.damages[0].amount = Mathf.RoundToInt(amount* damageReturnRatio);
		}

		Transform attacker = playerDamageable.lastAttacker;
		if (attacker != null)
		{
			Attack(0f, attacker.GetComponent<Damageable>());
		}
	}
}

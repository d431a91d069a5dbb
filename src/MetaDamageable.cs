using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Health is the sum of the parts' health; it takes damage only through its parts and dies with
/// them.
/// </summary>
public class MetaDamageable : Damageable {
	[SerializeField] protected List<Damageable> damageables = new List<Damageable>();
	public bool diesWithOneDeath;
	
	void Awake() {
		for (int i = 0; i < damageables.Count; ++i) {
			Damageable item = damageables[i];
			
			if (item == null) {
				continue;
			}
			
			item.listenersDamage += OnSubdamageableDamaged;
			item.listeners += OnSubdamageableDead;
		}
	}
	
	void OnDestroy () {
		for (int i = 0; i < damageables.Count; ++i) {
			Damageable item = damageables[i];
			
			if (item == null) {
				continue;
			}
			
			item.listenersDamage -= OnSubdamageableDamaged;
			item.listeners -= OnSubdamageableDead;
		}
	}
	
	/**
	 * Initializes the damageable, setting the amount of current health to the initial health
	 **/
	public override void Initialize(bool forceUpdate = false) {
		// Skipped while still alive, unless forceUpdate is set.
		if (health > 0 && forceUpdate == false) {
			return;
		}

		base.Initialize(forceUpdate);
		
		// Base Initialize sets the health values, which are then rebuilt from the sum of the
		// parts.
		initialHealth = 0;
		health = 0;
	
		for (int i = 0; i < damageables.Count; ++i) {
			Damageable item = damageables[i];
			
			if (item == null) {
				continue;
			}
			
			InternalConfigureNewSubdamageable(item);
		}
		
		health = initialHealth;
	}
	
	protected override void ResolveDeath(bool notify = true) {
		base.ResolveDeath(notify);
		
		for (int i = 0; i < damageables.Count; ++i) {
			Damageable item = damageables[i];
			
			if (item == null) {
				continue;
			}
			
			// Killing the whole also kills every part.
			item.ForceDeath(null, true);
		}
		
	}
	
	/**
	 * Add the provided damageble as a subitem of the metadamageble. This means that this damageable will be 
	 * affected by the damage affecting the subdamageables, will be considered dead when all of the subdamageables
	 * are as well (or one, depeding on diesWithOneDeath flag) and will add the initial and current health values
	 * of the subitems.
	 **/
	public void AddSubdamageable(Damageable damageable_) {
		// A part is never added twice, so its health is never counted twice.
		if (damageable_ == null || damageables.Contains(damageable_)) {
			return;
		}
		
		damageable_.listenersDamage += OnSubdamageableDamaged;
		damageable_.listeners += OnSubdamageableDead;
		
		damageables.Add(damageable_);
		InternalConfigureNewSubdamageable(damageable_);
	}
	
	protected void InternalConfigureNewSubdamageable(Damageable damageable_) {
		if (damageable_ == null) {
			return;
		}
		
		initialHealth += damageable_.initialHealth;
		health += damageable_.health;
	}
	
	public void RemoveSubdamageable(Damageable damageable_) {
		if (damageable_ == null || !damageables.Contains(damageable_)) {
			return;
		}
		
		initialHealth -= damageable_.initialHealth;
		health -= damageable_.health;
		
		damageable_.listenersDamage -= OnSubdamageableDamaged;
		damageable_.listeners -= OnSubdamageableDead;
		
		damageables.Remove(damageable_);
	}

	public void RemoveAllSubdamageables() {
		// Each item is taken out of the list by RemoveSubdamageable; null entries are dropped directly.
		while (damageables.Count > 0) {
            Damageable item = damageables[0];
            if (item == null) {
                damageables.RemoveAt(0);
                continue;
            }
			RemoveSubdamageable(item);
		}
	}
	
	protected void OnSubdamageableDamaged(Damageable damageable_, int amount, Vector3 position, Vector3 damageDirection) {
		// Each part's loss is mirrored on the whole, blamed on that part's last attacker.
		ModifyHealth(-amount, damageable_.lastAttacker);
	}
	
	protected void OnSubdamageableDead(Damageable damageable_) {
        if (diesWithOneDeath) {
            ForceDeath(null, true);
        }
        
        // Otherwise the whole dies only once every non-null part is dead.
        bool isMetaDead = true;
        for (int i = 0; i < damageables.Count; ++i) {
            Damageable item = damageables[i];
            if (item != null && !item.isDead) {
                isMetaDead = false;
                break;
            }
        }

        if (isMetaDead) {
            ForceDeath(null, true);
        }

    }
	
	public override int ReceiveDamage(Damage[] damages, List<Damage> additionalDamages, TeamID attackingTeam, Vector3 fromPosition, Transform attacker, float damageFactor = 1f) {
		// Direct hits on the whole are ignored; damage must land on a part.
		return 0;
	}
	
	/**
	 * Modifies the current health by the specified amount. This means that it ammends to all of the
	 * subdamageables, independently of the weight of their current healths.
	 **/
	public override void ModifyCurrentHealth(int amount) {
		
		// Spreads amount over the parts, with each share recomputed from what is left. Example: 10
		// over 3 parts gives 3, 3, 4.
		int individualAmount = Mathf.FloorToInt((float)amount / damageables.Count);
		int accumulated = 0;
		
		for (int i = 0; i < damageables.Count; ++i) {
			Damageable item = damageables[i];
			
			if (item == null) {
				continue;
			}
			
			item.ModifyCurrentHealth(individualAmount);
			accumulated += individualAmount;
			individualAmount = Mathf.FloorToInt(((float)amount - accumulated) / (damageables.Count - i - 1));
		}
		
		// The whole also changes by the full amount.
		base.ModifyCurrentHealth(amount);
	}
	
	public override void ModifyInitialHealth(int amount) {
		
		// Shares are split the same way as in ModifyCurrentHealth.
		int individualAmount = Mathf.FloorToInt((float)amount / damageables.Count);
		int accumulated = 0;
		
		for (int i = 0; i < damageables.Count; ++i) {
			Damageable item = damageables[i];
			
			if (item == null) {
				continue;
			}
			
			item.ModifyInitialHealth(individualAmount);
			accumulated += individualAmount;
			individualAmount = Mathf.FloorToInt(((float)amount - accumulated) / (damageables.Count - i - 1));
		}
		
		base.ModifyInitialHealth(amount);
	}
	
	public void UpdateInitialHealth() {
		initialHealth = 0;
		
		for (int i = 0; i < damageables.Count; ++i) {
			if (damageables[i] == null) {
				continue;
			}
			
			initialHealth += damageables[i].initialHealth;
		}
	}
}

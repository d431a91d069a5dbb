/*
 * Holds one scope's combat counters for a character: deaths, attacks, health lost and weapons
 * picked as plain integers, plus per-troop-type tallies of killers, kills and damagers and
 * per-weapon-type damage. Total damage and average damage per attack are not stored. They are
 * derived on each read from the per-weapon table. Append folds another instance into this one by
 * summing the counters and passing each dictionary pair to AddIntValue. Reset zeroes the counters
 * and empties the tables so the same object can be reused.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections;
using System.Collections.Generic;
using GARNOVO;

/// <summary>
/// Statistics of a character for a single player scope.
/// </summary>
[System.Serializable]
public class CharacterScopeStatistics
{
	#region FIELDS
	/// <summary>
	/// Non-generic subclass that fixes the key and value types and forwards the initial capacity
	/// and key comparer to SerializableDictionary.
	/// </summary>
	[System.Serializable]
	public class SDictTroopTypeToInt : SerializableDictionary<TroopType,int>
	{
		public SDictTroopTypeToInt(int capacity, IEqualityComparer<TroopType> comparer) : base (capacity, comparer){}
	}

	[System.Serializable]
	public class SDictWeaponTypeToInt : SerializableDictionary<Weapon.WeaponType,int>
	{
		public SDictWeaponTypeToInt(int capacity, IEqualityComparer<Weapon.WeaponType> comparer) : base (capacity, comparer){}
	}

	public int deaths;
	public SDictTroopTypeToInt killers = new SDictTroopTypeToInt(16, TroopTypeComparer.Default);

	public int lastKiller;

	public int weaponsPicked;

	public int attacksDone;
	public int healthLost;

	[SerializeField]
	public SDictTroopTypeToInt kills = new SDictTroopTypeToInt(16, TroopTypeComparer.Default);
	[SerializeField]
	public SDictTroopTypeToInt damagers = new SDictTroopTypeToInt(16, TroopTypeComparer.Default);
	[SerializeField]
	public SDictWeaponTypeToInt damagesPerWeaponType = new SDictWeaponTypeToInt(10, Weapon.WeaponTypeComparer.Default);
	#endregion

	#region PROPERTIES

	/// <summary>
	/// Damage is read through damageDone, so it is re-summed on every call. Zero attacks yields 0
	/// instead of dividing by zero. Example: 30 damage over 4 attacks gives 7.5.
	/// </summary>
	public float avgDamagePerAttack { get { return attacksDone == 0 ? 0 : (float)damageDone / attacksDone; } }

	public int damageDone
	{
		get
		{
			var result = 0;
			// Sums every per-weapon-type value, and an empty table gives 0. The keys are copied
			// into a list and walked by index, so the total is a plain sum of all entries.
			var weapons = new List<Weapon.WeaponType>(damagesPerWeaponType.Keys);

			for (int index = 0; index < weapons.Count; index++)
			{
				Weapon.WeaponType key = weapons [index];
				if (damagesPerWeaponType.ContainsKey(key))
				{
					result += damagesPerWeaponType[key];
				}
			}
			return result;
		}
	}
	#endregion

	#region FUNCTIONS
	public void Append(CharacterScopeStatistics stats)
	{
		if (stats == null) return;

		deaths += stats.deaths;
		weaponsPicked += stats.weaponsPicked;
		attacksDone += stats.attacksDone;
		healthLost += stats.healthLost;
		lastKiller = stats.lastKiller; // override interpretation as do NOT need last killer on killer stats
			
		using(var iter = stats.killers.GetEnumerator())
		{
			while(iter.MoveNext())
			{
				var killersPair = iter.Current;
				killers.AddIntValue(killersPair.Key, killersPair.Value);
			}
		}

		using(var iter = stats.kills.GetEnumerator())
		{
			while(iter.MoveNext())
			{
				var killsPair = iter.Current;
				kills.AddIntValue(killsPair.Key, killsPair.Value);
			}
		}

		using(var iter = stats.damagers.GetEnumerator())
		{
			while(iter.MoveNext())
			{
				var damagersPair = iter.Current;
				damagers.AddIntValue(damagersPair.Key, damagersPair.Value);
			}
		}

		using (var iter = stats.damagesPerWeaponType.GetEnumerator())
		{
			while (iter.MoveNext())
			{
				var killsPair = iter.Current;
				damagesPerWeaponType.AddIntValue(killsPair.Key, killsPair.Value);
			}
		}
	}

	public void Reset ()
	{
		deaths = 0;
		kills.Clear();
		weaponsPicked = 0;
		attacksDone = 0;
		healthLost = 0;
		damagesPerWeaponType.Clear();
		killers.Clear();
		damagers.Clear();
	}
	#endregion
}

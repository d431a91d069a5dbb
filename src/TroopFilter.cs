/*
 * Configures the level's troop pool on TroopManager's shared instance when the component wakes,
 * using the inspector settings below.
 */
using UnityEngine;
using System.Linq;

public class TroopFilter : MonoBehaviour
{

	[Tooltip("If above 0, filters the maximum troop level allowed")]
	public int maxLevel;

	[Tooltip("Load troops for top down levels (true), or side scrolling ones?")]
	public bool topDownLevel;

	[Tooltip("Troop types that cannot appear in the level")]
	public TroopType[] troopsForbidden = new TroopType[0];

	[Tooltip("Troop types included always in the level")]
	public TroopType[] troopsMandatory = new TroopType[0];

	[Tooltip("Attributes that should not appear. Usually bosses are forbidden in common generators")]
	[BitMask(typeof(TroopAttributes))]
	public TroopAttributes attributesForbidden = TroopAttributes.Boss | TroopAttributes.Companion | TroopAttributes.Trap | TroopAttributes.TopDown;

	[Tooltip("Should include troop from the Randoms faction or not?")]
	public bool useRandoms = true;

	#region UNITY

	void Awake()
	{
		FilterTroops();
	}
	#endregion

	/// <summary>
	/// The steps run in a fixed order on TroopManager. It loads the current faction's troops,
	/// applies the level cap, removes forbidden types, adds mandatory ones, and then filters out
	/// forbidden attributes. Because the attribute filter runs last, it comes after the mandatory
	/// types are added.
	/// </summary>
	public void FilterTroops()
	{
		var mgr = TroopManager.instance;
		mgr.LoadTroopsForFaction(mgr.currentFaction, topDownLevel, useRandoms, true);
		mgr.FilterTroopsLevel(maxLevel);
		mgr.RemoveTroopTypesForLevel(troopsForbidden);
		mgr.AddTroopTypesForLevel(troopsMandatory);
		mgr.FilterTroopsAttributes(attributesForbidden);
	}
}

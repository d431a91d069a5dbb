/*
 * Asset that maps each weapon type to its HUD icons and UI prefab; both lookups scan the array,
 * and the first entry with a matching type wins.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "WeaponAppearanceCollection", menuName = "Character Data/Weapon Appearance")]
public class WeaponAppearanceCollection : ScriptableObject
{
	[System.Serializable]
	public struct WeaponIcons
	{
		public Sprite iconSprite;
		public Sprite symbolSprite;
		public Sprite ammoSprite;
	}

	[System.Serializable]
	public struct WeaponUIAppearance
	{
		public Weapon.WeaponType weaponType;
		public WeaponIcons icons;
		public GameObject uiPrefab;
	}

	public WeaponUIAppearance[] weaponUIAppearances = new WeaponUIAppearance[0];

	public GameObject UIForWeaponType(Weapon.WeaponType weaponType)
	{
		for (int i = 0; i < weaponUIAppearances.Length; ++i)
		{
			if (weaponUIAppearances[i].weaponType == weaponType)
			{
				return weaponUIAppearances[i].uiPrefab;		
			}
		}

		// Callers get null when no entry matches the type.
		return null;
	}

	public WeaponIcons IconsForWeaponType(Weapon.WeaponType weaponType)
	{
		foreach (var uiAppearance in weaponUIAppearances)
		{
			if (uiAppearance.weaponType == weaponType)
			{
				return uiAppearance.icons;		
			}
		}

		// An unmatched type returns a struct whose three sprites are all null.
		return new WeaponIcons();
	}
}

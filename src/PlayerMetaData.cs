/*
 * Stores a player's progression counters and unlocked perk IDs. It offers a linear lookup and two
 * append methods that grow the array by copying it.
 */
using UnityEngine;

public class PlayerMetaData : ScriptableObject
{
	public int playerID;
	public int playerLevel;
	public int rescuedPeople;

	public int unlockedPerkPoints;
	public int unlockedPerkDefectsSlots;

	public int[] unlockedAssignablePerksIDs = new int[0];

	public bool IsPerkUnlockedByID(int perkID)
	{
		for (int i = 0; i < unlockedAssignablePerksIDs.Length; i++)
		{
			if (unlockedAssignablePerksIDs[i] == perkID)
				return true;
		}

		return false;
	}

	/// <summary>
	/// No duplicate check: unlocking an ID twice stores it twice, which IsPerkUnlockedByID still
	/// reports as unlocked.
	/// </summary>
	public void UnlockPerkID(int perkID)
	{
		int oldLength = unlockedAssignablePerksIDs.Length;
		int[] newArray = new int[oldLength + 1];
		System.Array.Copy(unlockedAssignablePerksIDs, newArray, oldLength);
		newArray [oldLength] = perkID;
		
		unlockedAssignablePerksIDs = newArray;
	}

	public void UnlockPerkIDs(int[] perkIDs)
	{
		int oldLength = unlockedAssignablePerksIDs.Length;
		int newLength = perkIDs.Length;
		
		// For example, 3 existing IDs plus 2 new ones give 5 slots: the old IDs in 0–2 and the new
		// in 3–4.
		int[] newArray = new int[oldLength + newLength];
		System.Array.Copy(unlockedAssignablePerksIDs, newArray, oldLength);
		System.Array.Copy(perkIDs, 0, newArray, oldLength, newLength);
		
		unlockedAssignablePerksIDs = newArray;
	}
}

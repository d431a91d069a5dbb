/*
 * Holds one player's assigned perk IDs and point allowance, and recomputes the points spent from
 * the perks' costs each time the asset is enabled.
 */
using UnityEngine;

public class PlayerCustomizationData : ScriptableObject
{
	public int playerID;
	protected PlayerMetaData metaData;

	public int perkPointsUsed;
	public int perkPointsAvailable {
		get { return perkPointsAllowed - perkPointsUsed; }
	}

	public int perkPointsAllowed;


	public int[] assignedPerks = new int[0];
	
	private void OnEnable()
	{
		perkPointsUsed = 0;

		// Without a PerksManager, perkPointsUsed stays 0, so perkPointsAvailable equals
		// perkPointsAllowed.
		if (!PerksManager.instanceAvailable)
			return;

		PerksManager perksMgr = PerksManager.instance;
		
		for (int i = 0; i < assignedPerks.Length; i++)
		{
			GenericPerk perk = perksMgr.GetPerkFromID(assignedPerks[i]);
			// IDs with no matching perk add no cost.
			if (perk == null)
				continue;

			perkPointsUsed += perk.cost;
		}
	}
	
}

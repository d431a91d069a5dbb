/*
 * Runs as a TopDownUpdater only in one chosen area. When onlyFirstTime is set, a match stores a
 * session flag keyed by the UniqueID, and CheckAlreadyDone reads that flag back on later checks.
 */
using UnityEngine;
using GARNOVO;

public class AreaDependantUpdater : TopDownUpdater
{
	[HideInInspector]
	[SerializeField]
	protected bool onlyFirstTime;
	[SerializeField]
	protected int areaID = 0;

	[HideInInspector]
	[SerializeField]
	protected UniqueID uniqueID;

	protected override string GetID()
	{
		if (uniqueID != null) return uniqueID.uniqueId;
		return string.Empty;
	}

	protected override bool CheckAlreadyDone()
	{
		return SessionPlayerPrefs.GetBool(GetID(), false);
	}

	protected override bool CheckAndUpdateRequirements(int currentArea)
	{
		int theAreaID = areaID;
		// Negative IDs count back from the last area: with five areas, -1 becomes 4.
		if (theAreaID < 0)
		{
			theAreaID = GameSessionManager.instance.numberOfAreas + theAreaID;
		}

		if (theAreaID != currentArea) return false;
		
		if (onlyFirstTime) SessionPlayerPrefs.SetBool(GetID(), true);

		return true;
	}

	public bool ActOnlyFirstTime()
	{
		return onlyFirstTime;
	}

	public void SetOnlyFirstTime(bool value)
	{
		if (onlyFirstTime == value) return;

		onlyFirstTime = value;
		// The session flag needs an ID, so an existing UniqueID is reused or a new one is added.
		if (onlyFirstTime && uniqueID == null)
		{
			uniqueID = GetComponent<UniqueID>();
			if (uniqueID == null)
			{
				uniqueID = gameObject.AddComponent<UniqueID>();
			}
		}
	}
}

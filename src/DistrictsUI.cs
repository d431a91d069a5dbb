/*
 * Keeps a grid listing infested districts and pending missions, plus labels naming the selected
 * mission and its distance from player 1. District entries are added through
 * InfestedDistrict.infestedListeners and removed when that district's endListeners fire. Mission
 * entries are rebuilt from the PlayerMissionSelector whenever its set of current missions changes,
 * and their highlight follows the selected mission. Update refreshes district entries and the
 * selection once per second, and repositions the grid at most once per frame after changes.
 */
using System.Collections.Generic;
using UnityEngine;

public class DistrictsUI : MonoBehaviour
{
	public GameObject districtUIPrefab;

	public GameObject targetMissionUIPrefab;

	public UILabel missionLabel;

	public UILabel distanceLabel;

	protected PlayerActionManager player;

	protected Mission mMission;

	protected MissionManager missionManager;

	public UIGrid grid;

	public string distanceSuffix = "m";

	protected List<Mission> currentMissions = new List<Mission>();

	/// <summary>
	/// Holds only the pending missions from currentMissions. OnMissionSelected compares it with the
	/// selector's list to decide whether to rebuild.
	/// </summary>
	protected HashSet<Mission> currentMissionsSet = new HashSet<Mission>();

	/// <summary>
	/// Each district paired with its entry, sorted so the district with the most seconds left comes
	/// first.
	/// </summary>
	protected List<Pair<InfestedDistrict, InfestedDistrictUI>> districtsUI = new List<Pair<InfestedDistrict, InfestedDistrictUI>>();

	protected List<TargetMissionUI> distanceMissionUIs = new List<TargetMissionUI>();

	protected float nextUpdateTime;

	protected bool shouldUpdateGrid;

	public PlayerMissionSelector missionSelector;

	public Mission mission
	{
		get
		{
			return mMission;
		}
		protected set
		{
			mMission = value;
			if (mMission != null && missionLabel != null)
			{
				ZipCodeController instance = ZipCodeController.instance;
				if (instance != null)
				{
					// Shows the localized short mission name followed by its zip code in brackets.
					missionLabel.text = Localization.Get(mission.missionNameKeyShort) + " [" + instance.ZipToString(mMission.zipCode) + "]";
				}
			}
		}
	}

	private void Start()
	{
		if (missionSelector != null)
		{
			// Applies the current selection once before subscribing, so later selections are the
			// only ones delivered by the event.
			OnMissionSelected(missionSelector);
			missionSelector.selectionListeners += OnMissionSelected;
		}
		missionManager = MissionManager.instance;
		InfestedDistrict.infestedListeners += AddDistrict;
		UpdateMissions();
		grid.sorting = UIGrid.Sorting.Vertical;
		player = PlayerActionManager.GetPlayerForID(1);
	}

	private void Update()
	{
		if (nextUpdateTime < Time.time)
		{
			for (int i = 0; i < districtsUI.Count; i++)
			{
				districtsUI[i].Second.UpdateUI();
			}
			UpdateMissions();
			// Limits district refreshes and mission polling to once per second.
			nextUpdateTime = Time.time + 1f;
		}
		if (shouldUpdateGrid)
		{
			shouldUpdateGrid = false;
			grid.Reposition();
		}
		if (mission == null)
		{
			// With no selected mission, the first current mission is shown instead.
			if (missionManager != null && currentMissions.Count > 0)
			{
				mission = currentMissions[0];
			}
		}
		else if (distanceLabel != null)
		{
			if (player == null)
			{
				player = PlayerActionManager.GetPlayerForID(1);
			}
			if (player != null)
			{
				float distance = Vector3.Distance(player.transform.position, mission.transform.position);
				// Truncates to a whole number. For example, 12.7 world units with a distanceFactor
				// of 10 shows "127m".
				distanceLabel.text = ((int)(distance * ZipCodeController.distanceFactor)).ToString() + distanceSuffix;
			}
		}
	}

	private void OnDestroy()
	{
		for (int i = 0; i < districtsUI.Count; i++)
		{
			InfestedDistrict first = districtsUI[i].First;
			if (first != null)
			{
				first.endListeners -= OnInfestationEnded;
			}
		}
		if (missionSelector != null)
		{
			missionSelector.selectionListeners -= OnMissionSelected;
		}
		InfestedDistrict.infestedListeners -= AddDistrict;
	}

	protected void UpdateMissions()
	{
		if (!(missionSelector == null))
		{
			mission = missionSelector.selectedMission;
		}
	}

	protected void AddDistrict(InfestedDistrict district)
	{
		if (district == null)
		{
			return;
		}
		district.endListeners += OnInfestationEnded;
		if (grid != null)
		{
			InfestedDistrictUI infestedDistrictUI = GARNOVO.GameObjectUtils.Instantiate<InfestedDistrictUI>(districtUIPrefab, worldPositionStays: true, grid.transform);
			if (infestedDistrictUI != null)
			{
				infestedDistrictUI.transform.localScale = Vector3.one;
				infestedDistrictUI.district = district;
				districtsUI.Add(new Pair<InfestedDistrict, InfestedDistrictUI>(district, infestedDistrictUI));
			}
			// After sorting, each entry's local y is set to its list index. The grid is set to
			// Vertical sorting in Start, so these positions feed its ordering at the next
			// Reposition.
			districtsUI.Sort(CompareBySecondsLeft);
			for (int i = 0; i < districtsUI.Count; i++)
			{
				InfestedDistrictUI second = districtsUI[i].Second;
				second.transform.localPosition = Vector3.up * i;
			}
			shouldUpdateGrid = true;
		}
	}

	/// <summary>
	/// Returns the new entry, or null for a null or non-pending mission, a missing grid or a failed
	/// instantiate.
	/// </summary>
	protected TargetMissionUI AddTargetMission(Mission mission)
	{
		// Only Pending missions get an entry.
		if (mission == null || mission.state != Mission.State.Pending)
		{
			return null;
		}
		if (grid != null)
		{
			TargetMissionUI targetMissionUI = GARNOVO.GameObjectUtils.Instantiate<TargetMissionUI>(targetMissionUIPrefab, worldPositionStays: true, grid.transform);
			if (targetMissionUI != null)
			{
				targetMissionUI.transform.localScale = Vector3.one;
				targetMissionUI.mission = mission;
				distanceMissionUIs.Add(targetMissionUI);
			}
			for (int i = 0; i < distanceMissionUIs.Count; i++)
			{
				TargetDistanceUI targetDistanceUI = distanceMissionUIs[i];
				targetDistanceUI.transform.localPosition = Vector3.up * i;
			}
			shouldUpdateGrid = true;
			return targetMissionUI;
		}
		return null;
	}

	protected void OnMissionSelected(PlayerMissionSelector selector)
	{
		bool missionsChanged = !currentMissionsSet.SetEquals(selector.currentMissions);
		if (missionsChanged)
		{
			if (grid != null)
			{
				// Every child of the grid is destroyed and the mission entry list cleared, so the
				// loop below recreates entries from scratch.
				List<Transform> childList = grid.GetChildList();
				while (childList.Count > 0)
				{
					Object.Destroy(childList[0].gameObject);
					childList.RemoveAt(0);
				}
			}
			distanceMissionUIs.Clear();
			currentMissions = selector.currentMissions;
			currentMissionsSet.Clear();
		}
		int i = 0;
		int uiIndex = 0;
		// uiIndex indexes distanceMissionUIs and lags i by each skipped mission, so it stays aligned
		// with the UI entries that exist.
		for (; i < currentMissions.Count; i++, uiIndex++)
		{
			Mission mission = currentMissions[i];
			if (mission.state != Mission.State.Pending)
			{
				uiIndex--;
				continue;
			}
			if (missionsChanged)
			{
				currentMissionsSet.Add(mission);
				TargetMissionUI targetMissionUI = AddTargetMission(mission);
				if (targetMissionUI == null)
				{
					uiIndex--;
					continue;
				}
			}
			// The entry matching this mission is looked up by uiIndex and highlighted if it is the
			// selected mission.
			TargetMissionUI targetMissionUI2 = distanceMissionUIs[uiIndex];
			if (targetMissionUI2 != null)
			{
				targetMissionUI2.SetSelected(targetMissionUI2.mission == missionSelector.selectedMission);
			}
		}
	}

	protected void OnInfestationEnded(InfestedDistrict district_, bool saved)
	{
		district_.endListeners -= OnInfestationEnded;
		for (int i = 0; i < districtsUI.Count; i++)
		{
			InfestedDistrict first = districtsUI[i].First;
			if (district_ == first)
			{
				// DestroyImmediate removes the entry right away, so the Reposition below no longer
				// lays it out.
				Object.DestroyImmediate(districtsUI[i].Second.gameObject);
				districtsUI.RemoveAt(i);
				break;
			}
		}
		if (grid != null)
		{
			grid.Reposition();
		}
	}

	/// <summary>
	/// Sorts in descending order of seconds left. For example, a with 30 s and b with 45 s gives a
	/// difference of -15, which returns 1, so b sorts first.
	/// </summary>
	private static int CompareBySecondsLeft(Pair<InfestedDistrict, InfestedDistrictUI> a, Pair<InfestedDistrict, InfestedDistrictUI> b)
	{
		float difference = a.First.secondsLeft - b.First.secondsLeft;
		if (difference == 0f)
		{
			return 0;
		}
		return (difference < 0f) ? 1 : (-1);
	}
}

/*
 * Lets one player pick a mission from the current list. Setting `playerID` binds the player and
 * their input. The mission list comes from `MissionManager` on start, when the player joins and
 * whenever the active area changes. The Switch button moves to the next pending mission.
 * `selectionListeners` fire only when the selected mission actually changes.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerMissionSelector : MonoBehaviour
{
	protected UserInput userInput;
	public delegate void SelectionEvent(PlayerMissionSelector selector);
	public SelectionEvent selectionListeners;

	public List<Mission> currentMissions = new List<Mission>();
	[SerializeField]
	protected int mPlayerID = -1;
	public int playerID
	{
		get
		{
			return mPlayerID;
		}
		set
		{
			mPlayerID = value;
			// Looks up both the player and the input for the new ID; the player may be null if
			// they have not joined yet.
			player = PlayerActionManager.GetPlayerForID(mPlayerID);
			userInput = UserInputManager.instance.UserInputForID(mPlayerID, true);
		}
	}
	public PlayerActionManager player { get; protected set; }
	protected int selectedIndex = 0;
	protected Mission mSelectedMission;
	public Mission selectedMission
	{
		get
		{
			return mSelectedMission;
		}
		protected set
		{
			// Assigning the same mission raises no event.
			if (mSelectedMission == value)
				return;
			mSelectedMission = value;
			if (selectionListeners != null)
			{
				selectionListeners(this);
			}
		}
	}

	private void Start()
	{
		// Assigning the serialized ID to itself runs the setter's lookups.
		playerID = playerID;
		GameSessionManager.areaListeners += OnActiveAreaChanged;
		if (player == null)
		{
			PlayerActionManager.playerJoinedListeners += OnPlayerJoined;
			// Missions are not loaded until the matching player joins.
			return;
		}

		InitializeMissions();
	}

	private void OnDestroy()
	{
		GameSessionManager.areaListeners -= OnActiveAreaChanged;
		PlayerActionManager.playerJoinedListeners -= OnPlayerJoined;
	}

	protected void OnActiveAreaChanged(int currentAreaID)
	{
		InitializeMissions();
	}

	protected void OnPlayerJoined(PlayerActionManager player_)
	{
		if (player_.playerID != playerID)
			return;

		player = player_;

		// Unsubscribes after the first match, so only one join is handled.
		PlayerActionManager.playerJoinedListeners -= OnPlayerJoined;

		if (userInput == null)
			userInput = UserInputManager.instance.UserInputForID(playerID, true);

		InitializeMissions();
	}

	private void InitializeMissions()
	{
		MissionManager missionManager = MissionManager.instance;
		if (missionManager != null)
		{
			currentMissions = missionManager.GetCurrentMissions();
		}

		// `selectedIndex` carries over from the old list, so the search resumes from the same
		// position.
		selectedMission = SelectPendingMission();
	}

	private void Update()
	{
		if (userInput == null)
			return;

		if (userInput.GetButtonUp(ActionKey.Switch))
		{
			if (currentMissions.Count == 0)
				return;

			selectedIndex++;
			// Wraps around the end. Example: with three missions, index 2 becomes 3 and then 0.
			if (selectedIndex >= currentMissions.Count)
				selectedIndex -= currentMissions.Count;

			selectedMission = SelectPendingMission();
		}
	}

	protected Mission SelectPendingMission()
	{
		int count = currentMissions.Count;
		if (count == 0)
			return null;

		// Brings an index from a longer, earlier list back into range.
		if (selectedIndex >= count)
			selectedIndex %= count;

		Mission mission;
		int checkedMissions = 0;
		int missionIndex = selectedIndex;
		// Checks each mission at most once, starting at `selectedIndex` and wrapping. Example:
		// with count 4 and index 2, it checks 2, 3, 0, 1. The first pending mission wins and moves
		// the index; if none is pending, it returns null and the index stays.
		while (checkedMissions < count)
		{
			if (missionIndex >= count)
				missionIndex -= count;

			mission = currentMissions[missionIndex];
			if (mission.state == Mission.State.Pending)
			{
				selectedIndex = missionIndex;
				return mission;
			}
			checkedMissions++;
			missionIndex++;
		}

		return null;
	}
}

/*
 * Binds a placed entrance object to a Mission and lets a player open a description screen for it.
 * On Start it works out a zip code, looks up a mission for the area of its own or its parent's
 * position when none is assigned, and then either deactivates itself or copies the mission state
 * into the animator and calls creationListeners. Update keeps the animator's I_State integer in
 * step with the mission state. UseByPlayer pauses the game and shows the UI, and the accept or
 * reject callbacks resume it. A static list, filled in Awake and emptied in OnDestroy, serves the
 * lookups by mission, type and area.
 */
using GARNOVO;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class MissionEntrance : MonoBehaviour, IPlayerInteractable, UIMissionDescriptionDelegate
{
	public Mission mission;
	/// <summary>
	/// Last mission state written to the animator; Update compares against it so the parameter is
	/// only set when the state changes.
	/// </summary>
	protected Mission.State previousState;
	/// <summary>
	/// Optional; when it dies, OnMissionDestroyed moves a Hidden mission to stateOnDestruction.
	/// </summary>
	[Tooltip("When this dies, the mission type changes")]
	[SerializeField]
	protected Damageable damageable;
	protected TopDownCell cell;

	public int zipCode;

	public UIMissionDescription missionDescriptionUI;
	/// <summary>
	/// Start moves the serialized UI reference here as a template and clears missionDescriptionUI,
	/// so the first UseByPlayer call instantiates a fresh copy.
	/// </summary>
	protected GameObject missionDescriptionUIPrefab;

	public PlayerDetector playerDetector;
	protected PlayerActionManager player;

	/// <summary>
	/// Bitwise OR of mission types handed to GetMissionForCityArea in Start; by default every
	/// listed type is included.
	/// </summary>
	public Mission.MissionType missionType = Mission.MissionType.DefendSupplies |
		Mission.MissionType.DestroyIRS |
		Mission.MissionType.Sewers |
		Mission.MissionType.EnemyHive |
		Mission.MissionType.BlackGateBuilding |
		Mission.MissionType.ElectricField |
		Mission.MissionType.Outskirts |
		Mission.MissionType.Hospital |
		Mission.MissionType.Bank |
		Mission.MissionType.Slaughterhouse |
		Mission.MissionType.ClearNeighbourhood |
		Mission.MissionType.FinalBoss |
		Mission.MissionType.Map;

	[SerializeField]
	protected Mission.State stateOnDestruction = Mission.State.Missed;

	public Animator animator;
	public static int hashed_I_State = Animator.StringToHash("I_State");

	/// <summary>
	/// Holds every entrance from Awake to OnDestroy, including ones Start deactivated for lack of a
	/// mission; the static lookups skip null entries and entrances without a mission.
	/// </summary>
	protected static List<MissionEntrance> entrances = new List<MissionEntrance>();

	public bool useParentPosition = true;

	public delegate void MissionEvent(MissionEntrance entrance);
	/// <summary>
	/// Called from Start only for entrances that end up with a mission, after their zip code and
	/// animator state are set.
	/// </summary>
	public static MissionEvent creationListeners;

	void Awake()
	{
		// Registered before Start, so lookups can see the entrance before its mission is resolved.
		entrances.Add(this);
	}

	protected virtual void Start()
	{
		if (missionDescriptionUI != null)
		{
			missionDescriptionUIPrefab = missionDescriptionUI.gameObject;
		}

		if (damageable != null)
		{
			damageable.listeners += OnMissionDestroyed;
		}

		// From here on the serialized object serves only as the template and is never shown
		// itself.
		missionDescriptionUI = null;

		if (ZipCodeController.instanceAvailable)
		{
			zipCode = ZipCodeController.instance.ZipCodeForPosition(transform.position);
		}

		// If the mission is unset, search for it
		if (mission == null && MissionManager.instanceAvailable)
		{
			MissionManager missionManager = MissionManager.instance;

			Vector3 pos = transform.position;
			if (useParentPosition && transform.parent != null)
			{
				pos = transform.parent.position;
			}

			GameSessionManager sessionManager = GameSessionManager.instance;
			mission = missionManager.GetMissionForCityArea(sessionManager.AreaIDForPosition(pos), pos, sessionManager.numberOfAreas, missionType);
			if (mission != null)
			{
				previousState = mission.state;
			}
		}

		// Without a mission the entrance shows the Missed state and deactivates, and OnDisable
		// then deactivates all its children.
		if (mission == null)
		{
			// Deactivate the entrance
			if (animator != null)
			{
				animator.SetInteger(hashed_I_State, (int)Mission.State.Missed);
			}
			gameObject.SetActive(false);
		}
		else
		{
			mission.zipCode = zipCode;

			if (animator != null)
			{
				animator.SetInteger(hashed_I_State, (int)mission.state);
			}

			if (creationListeners != null)
			{
				creationListeners(this);
			}
		}
		
	}

	protected virtual void OnDestroy()
	{
		if (damageable != null)
		{
			damageable.listeners -= OnMissionDestroyed;
		}

		if (entrances.Contains(this))
		{
			entrances.Remove(this);
		}
	}

	void OnEnable()
	{
		// OnEnable runs before Start on first activation, so the zip code can be set here and
		// again in Start.
		if (ZipCodeController.instance != null)
		{
			zipCode = ZipCodeController.instance.ZipCodeForPosition(transform.position);
		}

		// Re-enable all my children
		for (int i = 0; i < transform.childCount; i++)
		{
			transform.GetChild(i).gameObject.SetActive(true);
		}

		// UseByPlayer detaches the UI instance from this transform, so the child loop above does
		// not reach it and it is hidden through this reference.
		if (missionDescriptionUI != null)
		{
			missionDescriptionUI.gameObject.SetActive(false);
		}
	}

	void OnDisable()
	{
		// Disable all my children
		for (int i = 0; i < transform.childCount; i++)
		{
			transform.GetChild(i).gameObject.SetActive(false);
		}
	}

	void Update()
	{
		if (mission != null && previousState != mission.state)
		{
			if (animator != null)
			{
				animator.SetInteger(hashed_I_State, (int)mission.state);
			}
			previousState = mission.state;
		}
	}

	void OnPlayerDetected(PlayerDetector detector)
	{
		if (!detector.arePlayersDetected)
		{
			player = null;
		}
	}

	protected void OnMissionDestroyed(Damageable damaged)
	{
		if (mission == null)
		{
			return;
		}

		// Only a Hidden mission changes on destruction; any other state is kept.
		switch (mission.state)
		{
			case Mission.State.Hidden:
				mission.state = stateOnDestruction;
				break;
			default:
				break;
		}
	}

	public void UpdateMissionState(Mission.State state)
	{
		if (mission == null)
		{
			return;
		}
		mission.state = state;
	}

	public Vector3 PositionForMission()
	{
		if (playerDetector != null)
		{
			return playerDetector.GetBoundsForFirstArea().center;
		}

		return transform.position;
	}

	public bool UseByPlayer(PlayerActionManager player)
	{
		if (!enabled)
		{
			return false;
		}

		if (mission == null)
		{
			return false;
		}

		// Success, Locked, Hidden and Missed missions cannot be opened; every other state goes on
		// to show the UI.
		switch (mission.state)
		{
			case Mission.State.Success:
			case Mission.State.Locked:
			case Mission.State.Hidden:
			case Mission.State.Missed:
				return false;
			default:
				break;
		}

		UserInput brain = player.userInput;
		// A Use press that has been held longer than 0.2 seconds is ignored.
		if (brain != null && brain.GetButtonTimePressed(ActionKey.Use) > .2f)
		{
			return false;
		}

		// Create the UI screen
		if (missionDescriptionUI == null)
		{
			// Instantiate UI object as a child of this entrance
			GameObject newUI = GARNOVO.GameObjectUtils.Instantiate(missionDescriptionUIPrefab, true, transform);
			if (newUI != null)
			{
				// Store a reference
				missionDescriptionUI = newUI.GetComponent<UIMissionDescription>();
			}
		}

		if (missionDescriptionUI != null)
		{
			// Detached and placed at the world origin, so deactivating the entrance or its
			// children does not take the open screen with it.
			missionDescriptionUI.transform.SetParent(null);
			missionDescriptionUI.transform.position = Vector3.zero;
			// Pause the game as soon as possible
			PauseInGame.Pause(false);

			// Prepare the UI
			missionDescriptionUI.gameObject.SetActive(true);
			missionDescriptionUI.mission = mission;
			missionDescriptionUI.uiDelegate = this;
			missionDescriptionUI.Show();
		}

		return true;
	}

	public void OnMissionAccepted(UIMissionDescription missionUI, Mission mission)
	{
		// A mission that is not Pending is refused, and in that case the UI stays shown and the
		// game stays paused.
		if (!CanAcceptMission(mission))
		{
			return;
		}

		if (missionUI != null)
		{
			missionUI.Hide();
		}

		// Balances the pause made in UseByPlayer, so the mission's level does not start frozen.
		PauseInGame.Resume();
		MissionManager.instance.StartMission(mission);
	}

	public bool CanAcceptMission(Mission mission)
	{
		if (mission == null)
		{
			return false;
		}

		return mission.state == Mission.State.Pending;
	}

	public void OnMissionRejected(UIMissionDescription missionUI)
	{
		if (missionUI != null)
		{
			missionUI.Hide();
		}

		PauseInGame.Resume();
	}

	public static MissionEntrance EntranceForMission(Mission mission)
	{
		if (mission == null)
		{
			return null;
		}

		// Returns the first entrance whose mission is the same object.
		for (int i = 0; i < entrances.Count; i++)
		{
			MissionEntrance entrance = entrances[i];
			if (entrance == null)
			{
				continue;
			}

			if (mission == entrance.mission)
			{
				return entrance;
			}
		}

		return null;
	}

	public static List<MissionEntrance> EntrancesForMissionType(Mission.MissionType missionType)
	{
		List<MissionEntrance> entrancesForMissionType = new List<MissionEntrance>(0);

		for (int i = 0; i < entrances.Count; i++)
		{
			MissionEntrance entrance = entrances[i];
			if (entrance == null)
			{
				continue;
			}

			Mission mission = entrance.mission;
			if (mission == null || mission.missionType != missionType)
			{
				continue;
			}

			entrancesForMissionType.Add(entrance);
		}

		return entrancesForMissionType;
	}

	public static List<MissionEntrance> EntrancesForMissionTypeAtArea(Mission.MissionType missionType, int areaID)
	{
		// A negative area ID counts back from the end: with 4 areas, -1 becomes 3.
		int calculatedAreaId = areaID;
		if (calculatedAreaId < 0)
		{
			calculatedAreaId = GameSessionManager.instance.numberOfAreas + calculatedAreaId;
		}

		List<MissionEntrance> entrancesForMissionType = new List<MissionEntrance>(0);

		for (int i = 0; i < entrances.Count; i++)
		{
			MissionEntrance entrance = entrances[i];
			if (entrance == null)
			{
				continue;
			}

			Mission mission = entrance.mission;
			if (mission == null || mission.missionType != missionType)
			{
				continue;
			}

			if (mission.areaId != calculatedAreaId)
			{
				continue;
			}

			entrancesForMissionType.Add(entrance);
		}

		return entrancesForMissionType;
	}
}

/*
 * Keeps one mission manager alive across scenes. It creates missions for each city area when they
 * are first needed and keeps them by area and by position. It also counts successes for each
 * mission type, which set the difficulty. It switches the player between the city map and the
 * mission scenes. A city position is hashed into a mission id and looked up in that area's list.
 * If it isn't there, a prefab is picked by type mask and instantiated. StartMission sets the
 * mission that OnMissionStarted times and that OnMissionCompleted scores, and LoadNextLevel then
 * goes back to the city scene that StartMission recorded.
 */
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using GARNOVO;

public class MissionManager : MonoBehaviour
{
	public Mission[] missionPrefabs = new Mission[5];
	public Mission currentMission { get; protected set; }
	/// <summary>
	/// Game time since OnMissionStarted last set missionStartTime; before that call it counts from
	/// zero.
	/// </summary>
	public float missionTime => InGameTime.time - missionStartTime;
	[SerializeField] protected AnimationCurve hiveNumberPerArea;
	[SerializeField] protected AnimationCurve missionNumberPerArea;
	protected float missionStartTime;
	public Mission lastMission { get; protected set; }
	/// <summary>
	/// Any scope other than Character counts as a vehicle level; setting it picks only between
	/// Vehicle and Character.
	/// </summary>
	public bool playingVehicleLevel {
		get {
			return currentScope != PlayerActionManager.PlayerScope.Character;
		}
		set {
			currentScope = value ? PlayerActionManager.PlayerScope.Vehicle : PlayerActionManager.PlayerScope.Character;
		}
	}
	public PlayerActionManager.PlayerScope currentScope { get; set; }
	public int missionsSuccessful { get; protected set; }
	
	/// <summary>
	/// Round-robin cursor into missionPrefabs used by CreateMission; -1 means no random start has
	/// been chosen yet.
	/// </summary>
	protected int nextMissionPrefabIndex = -1;
	/// <summary>
	/// Points at the same list object stored in missionsPerArea for the current area, so missions
	/// added to that area show up here as well.
	/// </summary>
	protected List<Mission> currentMissions = new List<Mission>(8);
	/// <summary>
	/// Build index of the city scene, captured in StartMission; a negative value makes
	/// LoadNextLevel load defaultSceneName by name instead.
	/// </summary>
	protected int citySceneIndex = -1;
	
	public string defaultSceneName = "Level_Tank";
	
	//	STATIC
	protected static MissionManager mInstance = null;
	public static MissionManager instance {
		get {
			// Lazily creates the manager from a Resources prefab; Awake runs during Instantiate
			// and registers it. The result is null if the resource is missing or has no
			// MissionManager component.
			if (mInstance == null)
			{
				var response = Instantiate(Resources.Load("MissionManager")) as GameObject;
				if (response != null) {
					mInstance = response.GetComponent<MissionManager>();
				}
			}
			return mInstance;
		}
		protected set {
			mInstance = value;
		}
	}
	public static bool instanceAvailable {
		get {
			return mInstance != null;
		}
	}

	//  MonoBehaviour implementation
	void Awake()
	{
		// The first instance survives scene loads and clears shared state. That includes
		// plannedAppearances on the prefab assets, which otherwise keep their values between play
		// sessions.
		if (mInstance == null)
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
			
			missionsPerArea.Clear();
			missionTypesToStats.Clear();
			currentMissions.Clear();
			foreach (var mission in missionPrefabs) {
				mission.plannedAppearances = 0;
			}
		}
		else if (mInstance != this)
		{
			// A duplicate removes itself and returns before subscribing to sceneLoaded, so only
			// the kept instance reacts to scene changes.
			Destroy(gameObject);
			return;
		}
		
		UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
	}
	
	void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode) {
		// Rebinds currentMissions to the area active in the newly loaded scene.
		Initialize();
	}
	
	void Start()
	{
		Initialize();
	}
	
	void OnDestroy()
	{
		UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
		if (mInstance == this)
		{
			instance = null;
		}
	}

	//	The city is normally in another scene, we just need static to persist
	public void ResetData()
	{
		missionsPerArea.Clear();
		missionTypesToStats.Clear();
		currentMissions.Clear();
		lastMission = null;
		citySceneIndex = -1;
		nextMissionPrefabIndex = -1;
		missionsSuccessful = 0;
		foreach (var mission in missionPrefabs) {
			mission.plannedAppearances = 0;
		}
	}

	//	Private implementation
	protected void Initialize()
	{
		int cityArea = GameSessionManager.instance.currentCityArea;
		// An area that was never generated gets its empty list now, which its missions fill later.
		if (!missionsPerArea.ContainsKey(cityArea)) {
			missionsPerArea.Add(cityArea, new List<Mission>(8));
		}
		currentMissions = missionsPerArea[cityArea];
	}
	
	public int NumberOfMissionsAtArea(int areaID, int numberOfAreas)
	{
		// The curve is read in reverse area order: with 5 areas, area 0 is evaluated at 4 and area
		// 4 at 0.
		return Mathf.RoundToInt(missionNumberPerArea.Evaluate(numberOfAreas - 1 - areaID));
	}
	
	public int NumberOfHivesAtArea(int areaID, int numberOfAreas)
	{
		return Mathf.RoundToInt(hiveNumberPerArea.Evaluate(numberOfAreas - 1 - areaID));
	}
	
	protected Dictionary<int, List<Mission>> missionsPerArea = new Dictionary<int, List<Mission>>(5);
	
	//	Difficulty
	protected Dictionary<Mission.MissionType, Mission.MissionStats> missionTypesToStats = new Dictionary<Mission.MissionType, Mission.MissionStats>(5);
	
	//	Successes of the same type of mission, plus one level for every 3 other successes
	public int GetDifficultyLevelForMissionType(Mission.MissionType missionType)
	{
		switch(missionType)
		{
			case Mission.MissionType.BlackGateBuilding:
				if (missionTypesToStats.ContainsKey(missionType)) {
					// Black gate difficulty counts only its own successes and ignores other
					// missions.
					return missionTypesToStats[missionType].timesSucceeded;
				}
				return 0;
			case Mission.MissionType.Tutorial:
			case Mission.MissionType.FinalBoss:
				return 0;
			default:
				int t = 0;
				Mission.MissionStats stats;
				if (missionTypesToStats.TryGetValue(missionType, out stats)) {
					t = stats.timesSucceeded;
				}
				// Worked example: 7 total successes and 2 of this type give 2 + (5 / 3). The
				// integer division gives 1, so the level is 3.
				return (t + Mathf.CeilToInt(Mathf.Max(0, missionsSuccessful - t) / 3));
		}
	}
	
	public int GetDifficultyLevelForCurrentMission()
	{
		if (currentMission == null)
		{
			return 0;
		}
		return GetDifficultyLevelForMissionType(currentMission.missionType);
	}

	public List<Mission> GetCurrentMissions()
	{
		if (!GameSessionManager.instanceAvailable) {
			// A new list that isn't stored, returned when there is no session to name an area.
			return new List<Mission>();
		}
		return GetMissionsAtArea(GameSessionManager.instance.currentCityArea);
	}
	
	public List<Mission> GetMissionPrefabsToPlace()
	{
		List<Mission> missions = new List<Mission>(8);
		// Unlike the default mask of GetMissionForCityArea, this mask also allows FinalBoss. The
		// prefabs themselves are returned, not instances.
		Mission.MissionType allowedMissionTypes = (Mission.MissionType.DefendSupplies | Mission.MissionType.DestroyIRS | Mission.MissionType.ElectricField | Mission.MissionType.Hospital | Mission.MissionType.Bank | Mission.MissionType.Slaughterhouse | Mission.MissionType.FinalBoss);
		foreach (var mission in missionPrefabs) {
			if (MissionTypeUtils.Contains(allowedMissionTypes, mission.missionType)) {
				missions.Add(mission);
			}
		}
		return missions;
	}
	
	public List<Mission> GetMissionsAtArea(int cityArea) {
		if (missionsPerArea.ContainsKey(cityArea)) {
			return missionsPerArea[cityArea];
		}else{
			// An unknown area gets a fresh list that is not stored, so adding to it has no effect
			// on later lookups.
			return new List<Mission>();
		}
	}
	
	public Mission GetMissionForCityArea(int areaIndex, Vector3 position, int numberOfAreas, Mission.MissionType allowedMissionTypes = (Mission.MissionType.DefendSupplies | Mission.MissionType.DestroyIRS | Mission.MissionType.ElectricField | Mission.MissionType.Hospital | Mission.MissionType.Bank | Mission.MissionType.Slaughterhouse), bool createIfNotFound = true)
	{
		// Area -1 is allowed and yields an Outskirts mission in CreateMission; anything lower
		// returns null.
		if (areaIndex < -1) {
			return null;
		}
		List<Mission> missions = null;
		if (missionsPerArea.ContainsKey(areaIndex)) {
			missions = missionsPerArea[areaIndex];
		}else{
			missions = new List<Mission>(8);
			missionsPerArea.Add(areaIndex, missions);
		}
		//	If mission found on list of mission, return it
		int missionId = VectorExtensions.HashToInt(position);
		for (int i = 0; i < missions.Count; ++i) {
			Mission r = missions[i];
			if (r.missionId == missionId) {
				if (MissionTypeUtils.Contains(allowedMissionTypes, r.missionType)) {
					return r;
				}else{
					// A stored mission whose type is outside the mask blocks creation at that
					// position rather than being replaced.
					return null;
				}
			}
		}
		//	If mission not found on list, generate a new one
		if (!createIfNotFound) {
			return null;
		}
		var mission = CreateMission(areaIndex, missionId, position, numberOfAreas, allowedMissionTypes);
		if (mission == null) {
			return null;
		}
		missions.Add(mission);
		missionsPerArea[areaIndex] = missions;	//	update new missions list
		return mission;
	}
	
	protected Mission CreateMission(int areaIndex, int missionId, Vector3 position, int numberOfAreas, Mission.MissionType allowedMissionTypes = (Mission.MissionType.DefendSupplies | Mission.MissionType.DestroyIRS | Mission.MissionType.ElectricField | Mission.MissionType.Hospital | Mission.MissionType.Bank | Mission.MissionType.Slaughterhouse))
	{
		if (areaIndex == -1) {
			allowedMissionTypes = Mission.MissionType.Outskirts;
		}
		if (MissionTypeUtils.ContainsOnlyOne(allowedMissionTypes)) {
			return CreateMissionWithType(areaIndex, missionId, position, numberOfAreas, allowedMissionTypes);
		}
		int prefabCount = missionPrefabs.Length;
		if (prefabCount == 0) {
			return null;
		}
		// The first call picks a random start; later calls continue from where the last one
		// stopped, so successive missions rotate through the prefabs.
		if (nextMissionPrefabIndex < 0) {
			nextMissionPrefabIndex = UnityEngine.Random.Range(0, prefabCount);
		}
		// Worked example: with 5 prefabs and the cursor at 3, the loop checks 4, 0, 1, 2, 3 and
		// stops at the first prefab that is availableAtStart and in the mask.
		for (int i = 0; i < prefabCount; ++i) {
			++nextMissionPrefabIndex;
			if (nextMissionPrefabIndex >= prefabCount) {
				nextMissionPrefabIndex -= prefabCount;
			}
			var prefab = missionPrefabs[nextMissionPrefabIndex];
			if (prefab.availableAtStart && MissionTypeUtils.Contains(allowedMissionTypes, prefab.missionType)) {
				return InstantiateMission(prefab, areaIndex, missionId, position, numberOfAreas);
			}
		}
		return null;
	}
	
	protected Mission CreateMissionWithType(int areaIndex, int missionId, Vector3 position, int numberOfAreas, Mission.MissionType missionType)
	{
		int prefabCount = missionPrefabs.Length;
		if (prefabCount == 0) {
			return null;
		}
		if (areaIndex == -1) {
			missionType = Mission.MissionType.Outskirts;
		}
		// Takes the first prefab of the matching type and does not check availableAtStart.
		for (int i = 0; i < prefabCount; ++i) {
			Mission prefab = missionPrefabs[i];
			if (MissionTypeUtils.AreEqual(prefab.missionType, missionType)) {
				return InstantiateMission(prefab, areaIndex, missionId, position, numberOfAreas);
			}
		}
		return null;
	}
	
	protected Mission InstantiateMission(Mission missionPrefab, int areaIndex, int missionId, Vector3 position, int numberOfAreas)
	{
		// Parenting under this persistent object keeps the mission alive across scene loads along
		// with the manager.
		var mission = GameObjectUtils.Instantiate<Mission>(missionPrefab.gameObject, true, transform);
		if (mission == null) {
			return null;
		}
		mission.Initialize(missionId, areaIndex, position, numberOfAreas);
		return mission;
	}

	public Mission MissionForDistrict(InfestedDistrict district)
	{
		if (district == null)
		{
			return null;
		}
		for (int i = 0; i < currentMissions.Count; ++i)
		{
			Mission mission = currentMissions[i];
			// Returns the first enabled mission in the current area whose zipCode matches.
			if (mission.enabled && mission.zipCode == district.zipCode)
			{
				return mission;
			}
		}
		return null;
	}

	//	Interactions with the whole game
	public void StartMission(Mission mission)
	{
		if (mission == null)
		{
			return;
		}
		currentMission = mission;
		// Rewards are computed once per mission, on the first start, and kept for later starts.
		if (!currentMission.AreRewardsUpdated()) {
			currentMission.UpdateRewardsAvailable(GameSessionManager.instance.numberOfAreas);
		}

		// Records the city scene's index so that LoadNextLevel can return to it after the mission
		// scene.
		citySceneIndex = UnityEngine.SceneManagement.SceneManager.GetSceneByName(defaultSceneName).buildIndex;
		lastMission = currentMission;
		GameSessionManager.instance.MissionWillStart(mission);
		var sceneLoader = UISceneLoader.current;
		if (sceneLoader != null)
		{
			// The scope is switched to Character only when a loader exists to actually change
			// scene.
			playingVehicleLevel = false;
			sceneLoader.LoadSpecificScene(mission.sceneName, UISceneLoader.Flags.ShowHints | UISceneLoader.Flags.WaitingInput | UISceneLoader.Flags.WaitingSignal);
		}
	}
	
	public void OnMissionStarted()
	{
		if (InfestationManager.instanceAvailable)
		{
			InfestationManager.instance.Initialize();
		}
		missionStartTime = InGameTime.time;
		// Once the rewards are shown, the game goes on to the next level.
		LevelManager.instance.levelResultsListener -= LoadNextLevel;
		LevelManager.instance.levelResultsListener += LoadNextLevel;
	}
	
	public void OnMissionCompleted(LevelManager.CompletionType completionType, LevelManager.State state)
	{
		// Only an exit or a death is scored; other completion events are ignored.
		if (state != LevelManager.State.EXITED && completionType != LevelManager.CompletionType.DEAD)
		{
			return;
		}
		if(currentMission == null)
		{
			var session = GameSessionManager.instance;
			// With no mission set, the one at the origin of the current area is used, which may
			// create it.
			currentMission = GetMissionForCityArea(session.currentCityArea, Vector3.zero, session.numberOfAreas);
		}
		lastMission = currentMission;
		// Only a pending mission is scored, so a mission that already succeeded or failed doesn't
		// change the stats again.
		if (currentMission == null || currentMission.state != Mission.State.Pending) {
			return;
		}
		//	Increase stats
		var missionType = currentMission.missionType;
		//	Create if it does not already exists
		Mission.MissionStats stats;
		if (!missionTypesToStats.TryGetValue(missionType, out stats))
		{
			stats = new Mission.MissionStats();
			missionTypesToStats.Add(missionType, stats);
		}
		++stats.timesTried;
		if (completionType == LevelManager.CompletionType.SUCCESS) {
			++missionsSuccessful;
			++stats.timesSucceeded;
			currentMission.state = Mission.State.Success;
		}else{
			switch (currentMission.state) 
			{
				case Mission.State.Success:
					break;
				default:
					if (completionType == LevelManager.CompletionType.DEAD) {
						// A death leaves the mission pending so it can be tried again; any other
						// unsuccessful exit marks it failed.
						currentMission.state = Mission.State.Pending;
					}else{
						currentMission.state = Mission.State.Failure;
					}
					break;
			}
		}
		// Writes the counters back into the dictionary so the updated values are what later
		// difficulty lookups read.
		missionTypesToStats[missionType] = stats;
		GameSessionManager.instance.MissionEnded(currentMission, missionTime);
	}
	
	public Mission.State LastMissionResult()
	{
		// Prefers the last mission, then the current one; with neither it reports Pending.
		if (lastMission == null) {
			if (currentMission != null) {
				return currentMission.state;
			}else{
				return Mission.State.Pending;
			}
		}
		return lastMission.state;
	}
	
	public void LoadNextLevel()
	{
		var sceneLoader = UISceneLoader.current;
		if (sceneLoader != null)
		{
			GameSessionManager.instance.MapLevelWillStart(lastMission);
			playingVehicleLevel = true;
			// A negative index, after ResetData or before any StartMission, falls back to loading
			// the default scene by name.
			if (citySceneIndex < 0) {
				sceneLoader.LoadSpecificScene(defaultSceneName, UISceneLoader.Flags.ShowHints | UISceneLoader.Flags.WaitingInput | UISceneLoader.Flags.WaitingSignal);
			}else{
				sceneLoader.LoadSpecificSceneByIndex(citySceneIndex, UISceneLoader.Flags.ShowHints | UISceneLoader.Flags.WaitingInput | UISceneLoader.Flags.WaitingSignal);
			}
		}
	}
	
	public void LoadDefaultLevel()
	{
		// Unlike LoadNextLevel, this notifies the session even when no scene loader exists.
		GameSessionManager.instance.MapLevelWillStart(lastMission);
		var sceneLoader = UISceneLoader.current;
		if (sceneLoader != null)
		{
			playingVehicleLevel = true;
			sceneLoader.LoadSpecificScene(defaultSceneName, UISceneLoader.Flags.ShowHints | UISceneLoader.Flags.WaitingInput | UISceneLoader.Flags.WaitingSignal);
		}
	}

	public MissionReward[] GetLevelRewards()
	{
		if (currentMission == null)
		{
			// A fresh empty array when no mission is active, so callers never get null.
			return new MissionReward[0];
		}
		return currentMission.GetRewardsAvailable();
	}
}

/*
 * Keeps one GameSetupManager alive across scene loads and duplicate copies are destroyed. It picks
 * a GameSetupProfile from the serialized mode table and saves the chosen mode and difficulty to
 * CustomPlayerPrefs. Initialize reads the saved settings, pushes player count and mode into the
 * profile, then calls the profile's SetupLevel, which calls back into InstantiatePlayer. Spawn
 * points gathered through AddSpawningPoint are used up at random, one per spawned player.
 * Level-loading callbacks clear the spawn points and the initialized flag, so each new level runs
 * setup again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GARNOVO;

public class GameSetupManager : MonoBehaviour
{
	[SerializeField]
	protected GameMode gameMode;
	
	[SerializeField]
	protected GameModeToProfile[] gameModesToProfiles = new GameModeToProfile[0];
	
	[SerializeField]
	public PlayerToData[] prefabsData = new PlayerToData[0];
	
	protected DifficultyLevel difficultyLevel;

	protected int numberOfPlayers = 1;

	protected GameSetupProfile gameProfile;

	protected static GameSetupManager mInstance = null;

	public bool initializeOnStart = false;

	protected bool initialized = false;

    public List<Vector3> spawnPositions = new List<Vector3>();

	public static GameSetupManager instance
	{
	    get
	    {
	    	if (mInstance == null)
	    	{
                // The lookup first reuses any GameSetupManager already in the scene. If there is
                // none, it instantiates the "GameSetupManager" resource; that result is not
                // assigned here, so mInstance is set only if the new object's Awake runs.
                mInstance = FindObjectOfType<GameSetupManager>();

				if (mInstance == null)
				{
	                Instantiate(Resources.Load("GameSetupManager"));
				}
	    	}

	        return mInstance;
	    }

	    protected set 
	    { 
	    	mInstance = value; 
	    }
	}

	void Awake ()
	{
		if (mInstance == null)
		{
			instance = this;
			// Only the first manager is kept across scene loads and subscribed to level-loading
			// notices. Any later copy destroys its own GameObject.
			DontDestroyOnLoad(gameObject);

			LevelLoadNotifier.levelLoadingListeners += OnLevelLoading;
		}
		else if (mInstance != this)
		{
			Destroy(gameObject);
		}
	}

	void Start ()
	{
		// Start clears the flag, so a manager with initializeOnStart runs one full setup when it
		// starts. This setup never uses vehicles.
		initialized = false;

		if (initializeOnStart)
		{
			Initialize(false);
		}
	}

	void OnDestroy()
	{
		if (mInstance == this)
		{
			instance = null;
		}

		LevelLoadNotifier.levelLoadingListeners -= OnLevelLoading;
	}

	public GameMode SetGameMode(GameMode gameMode)
	{
		if (gameMode == GameMode.LoadFromPrefs)
		{
			// A stored value that is missing falls back to Single. The resolved mode is then
			// written back, so the next LoadFromPrefs reads the same value.
			gameMode = (GameMode)CustomPlayerPrefs.GetInt("GameMode", (int)GameMode.Single);
		}

		CustomPlayerPrefs.SetInt("GameMode", (int)gameMode);
		this.gameMode = gameMode;

		// The profile lookup matches on the gameMode field just assigned above. If no table entry
		// has that mode, gameProfile is null at the next line.
		gameProfile = LoadProfileForDifficultyLevel(difficultyLevel);
		gameProfile.SetGameMode(gameMode);
		// Single means one player; every other mode means two. This also resizes the profile's
		// per-player perk array.
		SetNumberOfPlayers(gameMode == GameMode.Single ? 1 : 2);

		return gameMode;
	}

	public void SetNumberOfPlayers(int numberOfPlayers_)
	{
		// The profile is loaded lazily, so this method can be called before any mode or difficulty
		// has been set.
		if (gameProfile == null)
		{
			gameProfile = LoadProfileForDifficultyLevel(difficultyLevel);
		}

		gameProfile.SetNumberOfPlayers(numberOfPlayers_);

		numberOfPlayers = numberOfPlayers_;
	}

	public void SetGameDifficulty(DifficultyLevel difficultyLevel_)
	{
		difficultyLevel = difficultyLevel_;

		CustomPlayerPrefs.SetInt("GameDifficulty", (int)difficultyLevel_);

		gameProfile = LoadProfileForDifficultyLevel(difficultyLevel_);

		if (gameProfile != null)
		{
			// The difficulty is saved and stored even when no profile matches the current mode.
			// Only the push into the profile is skipped in that case.
			gameProfile.SetDifficultyLevel(difficultyLevel_);
		}
	}

	public void Initialize(bool useVehicles = false)
	{
		if (initialized)
		{
			return;
		}

		// The flag is set before setup runs, so a reentrant call returns early. It is cleared
		// again below if no profile is found, which lets a later call retry.
		initialized = true;

		// gameMode is always reset here, so the mode is always read from prefs, with Single as the
		// fallback.
		gameMode = GameMode.LoadFromPrefs;

		if (gameMode == GameMode.LoadFromPrefs)
		{
			gameMode = (GameMode)CustomPlayerPrefs.GetInt("GameMode", (int)GameMode.Single);
		}

		if (difficultyLevel == DifficultyLevel.LoadFromPrefs)
		{
			// If no difficulty was saved, the stored value 1 is cast to DifficultyLevel.
			difficultyLevel = (DifficultyLevel)CustomPlayerPrefs.GetInt("GameDifficulty", 1);
		}

		gameProfile = LoadProfileForDifficultyLevel(difficultyLevel);

		if (gameProfile == null)
		{
			initialized = false;

			return;
		}

		// Player count and mode must reach the profile before SetupLevel, because the profile's
		// player-creation code reads them.
		gameProfile.SetNumberOfPlayers(numberOfPlayers);
		gameProfile.SetGameMode(gameMode);
		gameProfile.SetupLevel(this, useVehicles);
	}

	protected GameSetupProfile LoadProfileForDifficultyLevel(DifficultyLevel level)
	{
		// The first entry whose mode equals the current gameMode field wins. The level argument is
		// not part of the match. Returns null if no entry matches.
		foreach (GameModeToProfile gameModeToProfile in gameModesToProfiles)
		{
			if (gameModeToProfile.gameMode == gameMode)
			{
				return gameModeToProfile.profile;
			}
		}

		return null;
	}

	public void StartSessionInScene(string sceneName)
	{
		// Perks are applied before the scene load begins. gameProfile must already be set, by
		// Initialize or one of the setters.
		gameProfile.SetupGame();

		UISceneLoader.current.LoadSpecificScene(sceneName, UISceneLoader.Flags.ShowHints | UISceneLoader.Flags.WaitingInput | UISceneLoader.Flags.WaitingSignal);
	}

	protected void OnLevelLoading()
	{
        // Spawn points and the initialized flag are reset so the next level registers its own
        // points and Initialize runs again.
        spawnPositions.Clear();

        initialized = false;

		LevelLoadNotifier.levelLoadingListeners += OnLevelLoading;
	}

	public void OnLevelLoaded()
	{
		if (MissionManager.instanceAvailable)
		{
			MissionManager mManager = MissionManager.instance;

			// Setup runs only when a mission is active or a vehicle level is playing. The vehicle
			// flag chooses the vehicle setup path.
			if (mManager.currentMission != null || mManager.playingVehicleLevel)
			{
				Initialize(mManager.playingVehicleLevel);
			}
		}

        // Any spawn points left after setup are dropped, because players have already been placed.
        spawnPositions.Clear();

        // Removing before adding leaves exactly one subscription, however many times this runs.
        LevelLoadNotifier.levelLoadedListeners -= OnLevelLoaded;
		LevelLoadNotifier.levelLoadedListeners += OnLevelLoaded;
	}

	public bool IsPlayingSingleGame()
	{
		return gameMode == GameMode.Single;
	}

    public void AddSpawningPoint(Vector3 position)
    {
        spawnPositions.Add(position);
    }

	public PlayerActionManager InstantiatePlayer(PlayerActionManager.PlayerScope scope, int id)
	{
		PlayerToData playerData = null;

		for (int i = 0; i < prefabsData.Length; i++)
		{
			PlayerToData data = prefabsData[i];

			// The first prefab entry with the requested scope is used. With no match, no player is
			// created and null is returned.
			if (data.scope == scope)
			{
				playerData = data;

				break;
			}
		}

		if(playerData == null)
		{
            return null;
		}

	    PlayerActionManager playerInstance = GameObjectUtils.Instantiate<PlayerActionManager>(playerData.playerPrefab, true, null);

        if (spawnPositions.Count > 0)
        {
            // A random spawn point is taken and removed, so two players never get the same point.
            // With no points left, the prefab keeps its own position.
            int index = UnityEngine.Random.Range(0, spawnPositions.Count);

            playerInstance.transform.position = spawnPositions[index];

            spawnPositions.RemoveAt(index);
        }

        PlayerActionManager[] allPlayers = playerInstance.GetComponents<PlayerActionManager>();

        for (int i = 0; i < allPlayers.Length; i++)
        {
            PlayerActionManager player = allPlayers[i];

            // Ids count up from id, one per PlayerActionManager on the instance. For example, id 1
            // with two components gives ids 1 and 2.
            int playerID = i + id;

            player.playerID = playerID;

            UserInput playerUserInput = UserInputManager.instance.UserInputForID(playerID, true);
            playerUserInput.playerID = playerID;

            PlayerMoveController playerMoveController = player.moveController;
            playerMoveController.playerID = playerID;

            // Id 1 gets the first appearance manager; any other id gets the second.
            player.appearanceManager = (playerID == 1 ? playerData.player1AppearanceManager : playerData.player2AppearanceManager);
        }

		return playerInstance;
	}

	public static string GameModeTitleKey(GameMode mode_)
	{
		// Unknown modes, LoadFromPrefs included, return an empty key.
		switch (mode_)
		{
			case GameMode.Single:
				return "GAMEMODE_SINGLE_TITLE";
			case GameMode.Competitive:
				return "GAMEMODE_COMPETITIVE_DESC_TITLE";
			case GameMode.Cooperative:
				return "GAMEMODE_COOPERATIVE_TITLE";
			case GameMode.Contraoperative:
				return "GAMEMODE_CONTRAOPERATIVE_TITLE";
			default:
				break;
		}
		return String.Empty;
	}

	public static string GameModeDescriptionKey(GameMode mode_)
	{
		switch (mode_)
		{
			case GameMode.Single:
				return "GAMEMODE_SINGLE_DESC";
			case GameMode.Competitive:
				return "GAMEMODE_COMPETITIVE_DESC_DESC";
			case GameMode.Cooperative:
				return "GAMEMODE_COOPERATIVE_DESC";
			case GameMode.Contraoperative:
				return "GAMEMODE_CONTRAOPERATIVE_DESC";
			default:
				break;
		}
		return String.Empty;
	}

    [Serializable]
    public class PlayerToData
    {
        public GameObject playerPrefab;
        public PlayerActionManager.PlayerScope scope;
        public CharacterAppearanceManager player1AppearanceManager;
        public CharacterAppearanceManager player2AppearanceManager;
    }

    [Serializable]
	public class GameModeToProfile
	{
		public GameMode gameMode;
		public GameSetupProfile profile;
	}
}

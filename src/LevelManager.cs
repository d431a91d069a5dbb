using UnityEngine;

// Provides a singleton instance for level management
public class LevelManager : MonoBehaviour {
    /// <summary>
    /// IN_PROGRESS is never assigned by this class; result holds it only until OnGameEnded sets a
    /// real outcome.
    /// </summary>
    public enum CompletionType { SUCCESS, DEAD, MISSION_LOST, MISSION_MISSED, IN_PROGRESS }
	public enum State { PRE_CREATING, WAITING_RULES, CREATING, WAITING, STARTED, ENDED, EXITED }
	public delegate void LevelEvent();
	public delegate void GameResult(LevelManager levelManager, CompletionType completionType = CompletionType.SUCCESS);

	/// <summary>
	/// Assigning rules while in WAITING_RULES moves the state to CREATING and runs SetupLevel.
	/// Assigning the same reference again does nothing.
	/// </summary>
	protected LevelRules mLevelRules;
	public LevelRules levelRules {
		get { return mLevelRules; }
		set {
			if (mLevelRules == value)
				return;

			mLevelRules = value;
			if (state == State.WAITING_RULES && mLevelRules != null) {
                state = State.CREATING;
                mLevelRules.SetupLevel();
            }
		}
	}

    public DifficultyLevel difficultyLevel;

    public bool playersExited { get { return state == State.EXITED; } }
    public bool isEnded { get { return state == State.ENDED || state == State.EXITED; } }
    public bool started { get { return state == State.STARTED; } }

	public State state { get; protected set; }
	public CompletionType result { get; protected set; }

	public LevelEvent startListeners; // called when the level is started
	public LevelEvent levelResultsListener; // called when level results should be shown
	public GameResult goalResultListeners; // called when the level is completed, successfully or not
	public GameResult endListeners; // called when the level is finished and players have moved out

    protected static LevelManager mInstance; // singleton instance
	/// <summary>
	/// Reading this never returns null: it creates a new "LevelManager" GameObject when none
	/// exists. Use instanceAvailable to check without creating one.
	/// </summary>
	public static LevelManager instance { // singleton instance. Creates a new instance if needed
		get {
			if (mInstance == null) {
				GameObject container = new GameObject("LevelManager");
				mInstance = container.AddComponent<LevelManager>();
			}
			return mInstance;
		}
		protected set {
			mInstance = value;
		}
	}

    public static bool instanceAvailable { get { return mInstance != null; } }

    /// <summary>
    /// A manager already made for this scene (e.g. lazily by the rules) stays; a later copy removes itself.
    /// </summary>
    void Awake() {
        if (mInstance != null && mInstance != this) {
            DestroyImmediate(this);
            return;
        }
        state = State.PRE_CREATING;
        mInstance = this;
    }

    void Start() {
        // If the loader has already finished, Initialize runs here and sets the state to WAITING.
        // The PRE_CREATING setup below is then skipped.
        bool noLevelLoader = LevelLoadNotifier.current == null;
        if (!noLevelLoader) {
                if (LevelLoadNotifier.current.hasBeenLoaded) {
                    OnLevelLoaded();
                } else {
                    LevelLoadNotifier.levelLoadedListeners += OnLevelLoaded;
                }
        }

        // With no rules yet, the level waits in WAITING_RULES until the levelRules setter receives
        // some.
        if (state == State.PRE_CREATING) {
            if (levelRules != null) {
                state = State.CREATING;
                levelRules.SetupLevel();
            } else {
                state = State.WAITING_RULES;
            }
        }

        // Without a loader, Initialize runs after rule setup so the rules exist before Initialize
        // uses them.
        if (noLevelLoader) {
            Initialize();
        }
    }

    void OnDestroy() {
        if (mInstance == this) {
            instance = null;
        }
        // Removing a handler that was never added is harmless, so this runs on every path.
        LevelLoadNotifier.levelLoadedListeners -= OnLevelLoaded;
    }

    protected void OnLevelLoaded() {
        if (UISceneLoader.current != null) {
            UISceneLoader.current.HideLoader ();
        }
        Initialize();
    }

    public void Initialize() {
        GameSetupManager.instance.OnLevelLoaded();
        state = State.WAITING;
        // With rules, starting is left to the rules. Without rules, the level starts immediately.
        if (levelRules != null) {
            levelRules.Initialize ();
        } else {
            StartLevel();
        }
    }

	/// <summary>
	/// Starts the level, which will make player appear, troops spawn, goal appear, etc.
	/// </summary>
	public void StartLevel() {
		state = State.STARTED;

        if (MissionManager.instanceAvailable) {
            MissionManager.instance.OnMissionStarted ();
        }

        if (GameSessionManager.instanceAvailable) {
            GameSessionManager.instance.OnLevelStarted ();
        }

        if (startListeners != null) {
			startListeners.Invoke ();
		}
	}

    /// <summary>
    /// Lets the level manager know about the achievement of the game's goal. You may pass the completion type too.
    /// </summary>
	public void OnGameEnded(CompletionType completionType = CompletionType.SUCCESS) {
        // Once players have exited, later end reports are ignored and the stored result stays as
        // it was.
        if (playersExited) {
            return;
        }

        state = State.ENDED;
        bool success = completionType == CompletionType.SUCCESS;
        result = completionType;

        // Only failures are reported to missions here. Success reaches missions through
        // OnExitReached.
        if (!success && MissionManager.instanceAvailable) {
            MissionManager.instance.OnMissionCompleted (result, state);
        }

        if (goalResultListeners != null) {
            goalResultListeners.Invoke(this, completionType);
        }
    }

    /// <summary>
    /// Lets the level manager know that the exit has been reached and no players are in the scene anymore.
    /// </summary>
	public void OnExitReached() {

        // A level that ended with MISSION_LOST never reaches EXITED, so endListeners are not
        // called for it.
        if (state == State.EXITED || (state == State.ENDED && result == CompletionType.MISSION_LOST)) {
            return;
        }

		state = State.EXITED;
        if (endListeners != null) {
			// Listeners get the result stored by OnGameEnded. If the game never ended, this is the
			// default value.
			endListeners.Invoke(this, result);
		}

        if (MissionManager.instanceAvailable) {
            MissionManager.instance.OnMissionCompleted (result, state);
        }

        if (GameSessionManager.instanceAvailable) {
            GameSessionManager.instance.OnLevelEnded ();
        }
    }

    /// <summary>
    /// Lets the level manager know that the view from the level ended and the results are now on UI.
    /// </summary>
    public void OnLevelResultDone() {
        if (levelResultsListener != null) {
            levelResultsListener ();
        }
    }
}

/*
 * Tracks a level's loading progress and fires static loading and loaded callbacks. Awake registers
 * this as the current notifier and fires levelLoadingListeners. Update calls UpdateProgress until
 * progress reaches 1. After that, unless the scene loader is waiting for input, it calls
 * OnLevelCreated on the rules, fires levelLoadedListeners and removes itself.
 */
using UnityEngine;

public class LevelLoadNotifier : MonoBehaviour
{
	public delegate void LevelEvent();

	public static LevelEvent levelLoadedListeners;
	public static LevelEvent levelLoadingListeners;

	protected static LevelLoadNotifier mCurrent;

    public float progress { get; protected set; }
    public bool hasBeenLoaded { get { return progress >= 1; } }

	protected string mStatusMessageKey = string.Empty;
    public string statusMessageKey
    {
        get { return mStatusMessageKey; }
        protected set { mStatusMessageKey = value; }
    }

    public static LevelLoadNotifier current
    {
        get
        {
            return mCurrent;
        }
    }

    protected virtual void Awake()
	{
		if (mCurrent != null)
			Debug.LogError("There should not be more than one LevelLoadNotifier at the same time");

		mCurrent = this;
        progress = 0;

		// The delegate is copied and cleared before it is invoked, so each handler runs once and
		// handlers added during the call wait for the next load.
		LevelEvent evt = levelLoadingListeners;
		levelLoadingListeners = null;
		if (evt != null)
			evt();
	}

	private void OnDestroy()
	{
		mCurrent = null;
        progress = 0;
	}

	private void Update()
	{
		if (hasBeenLoaded)
		{
			// wait until the player has pressed the input to continue
			if (UISceneLoader.SceneLoaderCreated())
			{
				UISceneLoader loader = UISceneLoader.current;
				// While the WaitingInput bit is set, the loaded step waits and is retried on the
				// next frame.
				if ((loader.flags & UISceneLoader.Flags.WaitingInput) == UISceneLoader.Flags.WaitingInput)
					return;
			}

			LevelRules rules = LevelManager.instance.levelRules;
			if(rules != null)
			{
				rules.OnLevelCreated();
			}

			LevelEvent evt = levelLoadedListeners;
			levelLoadedListeners = null;
			if (evt != null)
				evt();

			// Only this component is destroyed, and its OnDestroy clears current.
			Destroy(this);

		}
		else UpdateProgress();
	}

    public void OnLevelLoaded()
    {
        progress = 1;
    }

    protected virtual void UpdateProgress()
    {
        // The base version marks the level as loaded right away. Subclasses can override this to
        // report gradual progress.
        OnLevelLoaded();
    }
}

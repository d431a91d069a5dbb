using System;
using System.Collections;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Loading screen and scene switch, kept across loads. While WaitingSignal is set it stays up until
/// the level's LevelLoadNotifier reports the level loaded; while WaitingInput is set it holds that
/// notifier back until a player presses submit.
/// </summary>
public class UISceneLoader : MonoBehaviour
{
    [Flags]
    public enum Flags
    {
        None = 0,
        ShowHints = 1,
        WaitingInput = 2,
        WaitingSignal = 4
    }

    public enum State
    {
        IDLE,
        LOADING,
        MUTE_GAME,
        WAITING_INPUT
    }

    public delegate void LoadEvent();
    public delegate void StateEvent(UISceneLoader loader, State previousState, State newState);

    /// <summary>
    /// Raised just before a scene starts loading, while the old scene still exists.
    /// </summary>
    public static LoadEvent willLoadListeners;

    /// <summary>
    /// Raised on every state change, as are the ISceneLoaderDelegate components under the loader.
    /// </summary>
    public StateEvent stateListeners;

    /// <summary>
    /// Flags of the current load; the loader clears them as each wait ends.
    /// </summary>
    public Flags flags { get; protected set; }

    public State state { get; protected set; }

    [SerializeField]
    protected GameObject loadingScreen;

    [SerializeField]
    protected GameObject inputPrompt;

    [SerializeField]
    protected UILabel hintLabel;

    [SerializeField]
    protected string[] hintKeys = new string[0];

    protected static UISceneLoader mCurrent;

    /// <summary>
    /// Lazily creates a loader on first access, so reading this never returns null; use
    /// currentAvailable or SceneLoaderCreated to check without creating one.
    /// </summary>
    public static UISceneLoader current
    {
        get
        {
            if (mCurrent == null)
            {
                GameObject newHolder = new GameObject("UISceneLoader");
                mCurrent = newHolder.AddComponent<UISceneLoader>();
            }

            return mCurrent;
        }

        protected set
        {
            mCurrent = value;
        }
    }

    public static bool currentAvailable
    {
        get
        {
            return mCurrent != null;
        }
    }

    public static bool SceneLoaderCreated()
    {
        return currentAvailable;
    }

    void Awake()
    {
        if (mCurrent == null)
        {
            current = this;
            DontDestroyOnLoad(gameObject);
            ShowScreen(false);
        }
        else if (mCurrent != this)
        {
            Destroy(gameObject);
        }
    }

    void OnDestroy()
    {
        if (mCurrent == this)
        {
            current = null;
        }
    }

    public void LoadSpecificScene(string sceneName, Flags flags_)
    {
        StartLoad(flags_);
        StartCoroutine(LoadRoutine(SceneManager.LoadSceneAsync(sceneName)));
    }

    public void LoadSpecificSceneByIndex(int buildIndex, Flags flags_)
    {
        StartLoad(flags_);
        StartCoroutine(LoadRoutine(SceneManager.LoadSceneAsync(buildIndex)));
    }

    /// <summary>
    /// Takes the loading screen down and clears what is left of the flags.
    /// </summary>
    public void HideLoader()
    {
        StopAllCoroutines();
        flags = Flags.None;
        ShowScreen(false);
        SetState(State.IDLE);
    }

    protected void StartLoad(Flags flags_)
    {
        StopAllCoroutines();
        flags = flags_;

        ShowScreen(true);
        if (hintLabel != null)
        {
            bool showHint = (flags & Flags.ShowHints) != 0 && hintKeys.Length > 0;
            hintLabel.text = showHint ? Localization.Get(hintKeys[UnityEngine.Random.Range(0, hintKeys.Length)]) : string.Empty;
        }

        SetState(State.LOADING);

        if (willLoadListeners != null)
        {
            willLoadListeners();
        }
    }

    protected IEnumerator LoadRoutine(AsyncOperation operation)
    {
        if (operation == null)
        {
            HideLoader();
            yield break;
        }

        while (!operation.isDone)
        {
            yield return null;
        }

        // The new level runs behind the screen until it reports itself loaded.
        SetState(State.MUTE_GAME);

        if ((flags & Flags.WaitingSignal) != 0)
        {
            while (LevelLoadNotifier.current != null && !LevelLoadNotifier.current.hasBeenLoaded)
            {
                yield return null;
            }
            flags &= ~Flags.WaitingSignal;
        }

        if ((flags & Flags.WaitingInput) != 0)
        {
            SetState(State.WAITING_INPUT);
            if (inputPrompt != null)
            {
                inputPrompt.SetActive(true);
            }

            while (!SubmitPressed())
            {
                yield return null;
            }

            if (inputPrompt != null)
            {
                inputPrompt.SetActive(false);
            }
            flags &= ~Flags.WaitingInput;
        }

        // A level notifier hides the loader through the level once released; without one nothing
        // else would.
        if (LevelLoadNotifier.current == null)
        {
            HideLoader();
        }
    }

    /// <summary>
    /// Any player's submit; with no input system ready nobody can press, so it doesn't wait.
    /// </summary>
    protected bool SubmitPressed()
    {
        if (!ReInput.isReady || ReInput.players == null)
        {
            return true;
        }

        var players = ReInput.players.GetPlayers(true);
        for (int i = 0; i < players.Count; i++)
        {
            if (players[i].GetButtonDown((int)ActionKey.MenuSubmit))
            {
                return true;
            }
        }

        return false;
    }

    protected void ShowScreen(bool show)
    {
        if (loadingScreen != null)
        {
            loadingScreen.SetActive(show);
        }

        if (!show && inputPrompt != null)
        {
            inputPrompt.SetActive(false);
        }
    }

    protected void SetState(State newState)
    {
        State previousState = state;
        if (previousState == newState)
        {
            return;
        }

        state = newState;

        if (stateListeners != null)
        {
            stateListeners(this, previousState, newState);
        }

        ISceneLoaderDelegate[] delegates = GetComponentsInChildren<ISceneLoaderDelegate>(true);
        for (int i = 0; i < delegates.Length; i++)
        {
            delegates[i].OnLoaderStateChanged(this, previousState, newState);
        }
    }
}

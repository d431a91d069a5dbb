/*
 * Sends gameplay events to Google Analytics through one reused EventHitBuilder. Awake gives every
 * metric and dimension a starting value, hooks session start and end and scene-loader state
 * changes, and starts the analytics session. A session start records the game mode. When the scene
 * loader enters MUTE_GAME, the current LevelManager is subscribed so level endings log an event
 * with the mission and player 1's stats; a session end logs player 1's stats. The builder is
 * shared, so values set for one event go out with every later event until they are overwritten.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameAnalytics : MonoBehaviour
{
    /// <summary>
    /// These IDs are the keys for the builder's custom dimension and metric dictionaries.
    /// </summary>
    public const int DimensionID_GameMode = 1;
    public const int DimensionID_LevelName = 2;
    public const int DimensionID_LevelResult = 3;

    public const int MetricID_SessionTime = 1;
    public const int MetricID_PlayerLevel = 2;
    public const int MetricID_PlayerMoney = 3;

    protected EventHitBuilder hitBuilder;

    protected LevelManager mLevelManager;
    protected LevelManager levelManager {
        get {
            return mLevelManager;
        }
        set {
            // Assigning the same manager again returns early, so OnLevelEnded is never subscribed
            // twice; a new manager replaces the old subscription.
            if (mLevelManager == value)
            {
                return;
            }
            if(mLevelManager != null)
            {
                mLevelManager.endListeners -= OnLevelEnded;
            }
            mLevelManager = value;
            if (mLevelManager != null)
            {
                mLevelManager.endListeners += OnLevelEnded;
            }
        }
    }

    void Awake()
    {
        // Survives scene loads so the session hooks and the level subscription carry over between
        // scenes.
        DontDestroyOnLoad(gameObject);

        hitBuilder = new EventHitBuilder();

        GameSessionManager.startListeners += OnSessionStarted;
        GameSessionManager.endListeners += OnSessionEnded;

        UISceneLoader.current.stateListeners += OnSceneLoaderStateChanged;

        hitBuilder.SetEventCategory("Gameplay");
        // Every metric and dimension gets a value before any event is sent.
        hitBuilder.SetCustomMetric(GameAnalytics.MetricID_PlayerLevel, "0");
        hitBuilder.SetCustomMetric(GameAnalytics.MetricID_PlayerMoney, "0");
        hitBuilder.SetCustomMetric(GameAnalytics.MetricID_SessionTime, "0");

        hitBuilder.SetCustomDimension(GameAnalytics.DimensionID_GameMode, "");
        hitBuilder.SetCustomDimension(GameAnalytics.DimensionID_LevelName, "");
        hitBuilder.SetCustomDimension(GameAnalytics.DimensionID_LevelResult, "");
        GoogleAnalyticsV4.getInstance().StartSession();
    }

    void OnDestroy()
    {
        // Unsubscribes only from managers reported as available.
        if (GameSessionManager.instanceAvailable)
        {
            GameSessionManager.startListeners -= OnSessionStarted;
            GameSessionManager.endListeners -= OnSessionEnded;
        }

        if (UISceneLoader.currentAvailable)
        {
            UISceneLoader.current.stateListeners -= OnSceneLoaderStateChanged;
        }

        // Assigning through the property removes the subscription from the current LevelManager.
        levelManager = null;       
    }

    public void LogEvent(string action, string label = null, long value = 1)
    {
        SetCommonData(action, label, value);
        SendHitBuilder();
    }

    protected void SetCommonData(string action, string label = null, long value = 1)
    {
        // Session time is refreshed for every event; the other metrics keep their last values.
        hitBuilder.GetCustomMetrics()[GameAnalytics.MetricID_SessionTime] = StringUtils.TimeToMMSSss(GameSessionManager.instance.currentSessionTime);
        hitBuilder.SetEventAction(action);

        if (label == null)
        {
            label = string.Empty;
        }
        hitBuilder.SetEventLabel(label);

        hitBuilder.SetEventValue(value);
    }

    protected void SendHitBuilder()
    {
        GoogleAnalyticsV4.getInstance().LogEvent(hitBuilder);
    }

    protected void AppendPlayerStats(PlayerActionManager player)
    {
        if (player == null)
        {
            return;
        }

        Dictionary<int, string> customMetrics = hitBuilder.GetCustomMetrics();
        // If player is null these metrics keep the values from earlier events.
        customMetrics[GameAnalytics.MetricID_PlayerLevel] = player.currentLevel.ToString();
        customMetrics[GameAnalytics.MetricID_PlayerMoney] = player.money.ToString();
    }

    private void OnSessionStarted(GameMode gameMode)
    {
        // Set at session start and sent with every event that follows.
        hitBuilder.GetCustomDimensions()[GameAnalytics.DimensionID_GameMode] = gameMode.ToString();
    }

    private void OnSessionEnded()
    {
        // Only the player with ID 1 is reported.
        PlayerActionManager player = PlayerActionManager.GetPlayerForID(1);
        AppendPlayerStats(player);
        LogEvent("SessionEnded");
    }

    private void OnSceneLoaderStateChanged(UISceneLoader loader, UISceneLoader.State previousState, UISceneLoader.State newState)
    {
        if(newState == UISceneLoader.State.MUTE_GAME)
        {
            if(LevelManager.instanceAvailable)
            {
                // The level manager is picked up only on entering MUTE_GAME; the property moves
                // the subscription if it is a different one.
                levelManager = LevelManager.instance;
            }
        }
    }

    private void OnLevelEnded(LevelManager levelManager, LevelManager.CompletionType completionType)
    {
        bool levelEvent = true;
        string action = null;
        switch (completionType)
        {
            case LevelManager.CompletionType.DEAD:
                action = "Level lost by dead";
                break;
            case LevelManager.CompletionType.MISSION_LOST:
                action = "Level lost";
                break;
            case LevelManager.CompletionType.MISSION_MISSED:
                action = "Level missed";
                break;
            case LevelManager.CompletionType.SUCCESS:
                action = "Level success";
                break;
            default:
                // Other completion types send no event.
                levelEvent = false;
                break;
        }

        if(!levelEvent)
        {
            return;
        }

        Mission mission = null;
        if (MissionManager.instanceAvailable)
        {
            mission = MissionManager.instance.currentMission;
        }
        // Never assigned a value, so SetCommonData sends an empty label.
        string label = null;
        // Without a current mission, the level name and result dimensions keep the values from the
        // previous level.
        if (mission != null)
        {
            // A mission named "Docks" in area 3 gives "Docks_3".
            hitBuilder.GetCustomDimensions()[GameAnalytics.DimensionID_LevelName] = string.Format("{0}_{1}", mission.name, mission.areaId);
            hitBuilder.GetCustomDimensions()[GameAnalytics.DimensionID_LevelResult] = completionType.ToString();
        }


        PlayerActionManager player = PlayerActionManager.GetPlayerForID(1);
        AppendPlayerStats(player);
        LogEvent(action, label);
    }


}

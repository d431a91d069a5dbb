/*
 * Stores one save slot as a ScriptableObject, serialized to JSON and read or written by a platform
 * storage provider under the persistent data path, with a file key made of the prefix plus the
 * slot ID. LoadSavedData creates a placeholder instance whose provider later calls OnDataLoaded,
 * which replaces the static loadedData with a fresh instance filled from JSON and syncs its
 * per-player statistics with the StatisticsManager. Saving folds mission and session statistics
 * into the global ones, copies them back here while keeping the per-slot session counts, and
 * writes the JSON; OnDataSaved then runs the caller's callback.
 */
using System;
using System.IO;
using UnityEngine;

using GARNOVO.Storage;


public class SaveGameData : ScriptableObject, IStorageProviderDelegate
{
    /// <summary>
    /// Set to a placeholder by LoadSavedData and replaced by the filled instance once loading
    /// completes; SaveCurrentData does nothing while it is null.
    /// </summary>
    public static SaveGameData loadedData {get; protected set;}

    public const string SaveDataPrefix = "SaveData_";

    public int ID;

    /// <summary>
    /// Taken from the first player's statistics; 0 when the slot holds none.
    /// </summary>
    public int sessionsPlayed {
        get {
            if (stats.Length > 0) {
                return stats[0].sessionsPlayed;
            } else {
                return 0;
            }
        }
    }

    #region Save Variables

    [SerializeField]
    protected CharacterStatistics[] stats = new CharacterStatistics[0];

    [SerializeField]
    public float mTotalSessionTime;

    [SerializeField]
    public float mTotalInGameTime;

    [SerializeField]
    public DateTime lastPlayTime;

    #endregion

    #region Auxiliar Variables

    /// <summary>
    /// Together with the slot ID this fixes the file location: persistentDataPath/subDirName with
    /// key SaveData_&lt;ID&gt;, e.g. ID 2 uses the key SaveData_2.
    /// </summary>
    public string subDirName = "SavesDir";

    protected IStorageProvider storageProvider;

    protected Action<SaveGameData> callOnLoad;

    protected Action callOnSave;

    #endregion


    #region Save / Load


    void OnEnable()
    {
        // OnEnable runs when CreateInstance makes the object, so each instance has its own
        // provider before any load or save is requested.
        if (storageProvider == null)
        {
            storageProvider = GARNOVO.PlatformSpecifics.instance.GetNewStorageProvider();
        }
    }


    public static void LoadSavedData (string subDirName_, int id, Action<SaveGameData> callOnLoad_ = null) {
        loadedData = CreateInstance<SaveGameData> ();
        loadedData.LoadDataFrom(subDirName_, id, callOnLoad_);
    }

    public void LoadDataFrom (string subDirName_, int id, Action<SaveGameData> callOnLoad_) {
        ID = id;
        subDirName = subDirName_;
        callOnLoad = callOnLoad_;

        string path = System.IO.Path.Combine(Application.persistentDataPath, subDirName);

        // The provider answers through OnDataLoaded on this object, which is how the stored
        // callback is reached.
        storageProvider.LoadData(path, SaveDataPrefix + ID, this);
    }


    public static void SaveCurrentData (Action callOnSave_) {
        if (loadedData != null) {
            loadedData.SaveData(callOnSave_);
        }
    }

    public void SaveData (Action callOnSave_) {
        // Entries not yet tied to a player are swapped for the manager's global stats of player i
        // + 1.
        FillStats();
        StatisticsManager statisticsManager = StatisticsManager.instance;

        // Order matters: mission goes into session, session into global, and only then are mission
        // and session cleared; clearing first would lose the latest session.
        statisticsManager.CombineGlobalStats();
        statisticsManager.ResetSessionStatistics();

        // LoadGlobalStatistics replaces the stats array, so session counts are kept by index first
        // and copied back afterwards; e.g. counts 3 and 5 copied into a three-entry array leave
        // the third entry's own count.
        int[] sessionsPlayed = new int[stats.Length];
        for (int i = 0; i < stats.Length; i++) sessionsPlayed[i] = stats[i].sessionsPlayed;

        // stats now refers to the manager's own global array, so the restored counts are also seen
        // by the manager.
        statisticsManager.LoadGlobalStatistics(out stats);

        for (int i = 0; i < stats.Length && i < sessionsPlayed.Length; i++) stats[i].sessionsPlayed = sessionsPlayed[i];

        lastPlayTime = DateTime.Now;

        this.callOnSave = callOnSave_;

        storageProvider.SaveData(System.IO.Path.Combine(Application.persistentDataPath, subDirName), SaveDataPrefix + ID, JsonUtility.ToJson(this), this);
    }


    public void OnDataLoaded(string stringData, int requestID)
    {
        // A new instance is filled instead of this one, so the object that started the load stops
        // being loadedData here.
        loadedData = CreateInstance<SaveGameData>();

        if (!string.IsNullOrEmpty(stringData)) {
            JsonUtility.FromJsonOverwrite(stringData, loadedData);
        }

        loadedData.hideFlags = HideFlags.HideAndDontSave;

        StatisticsManager statisticsManager = StatisticsManager.instance;
        // No stored data means a new slot: it keeps this request's ID and folder and adopts the
        // manager's current global stats; stored data instead overwrites the manager's global
        // stats player by player.
        if (string.IsNullOrEmpty(stringData)) {
            loadedData.ID = ID;
            loadedData.subDirName = subDirName;

            statisticsManager.LoadGlobalStatistics(out loadedData.stats);
        } else {
            statisticsManager.RestoreGlobalStatistics (loadedData.stats);

            Debug.Log ("Loaded saved slot [" + ID + "] total session time:  " + StringUtils.TimeToMMSSss(loadedData.totalSessionTime) + "s, total in game time = " + StringUtils.TimeToMMSSss(loadedData.totalInGameTime));
        }

        // Each player's stats switch to the current mission's scope before the callback sees them.
        PlayerActionManager.PlayerScope scope = MissionManager.instance.currentScope;
        for (int i = 0; i < loadedData.stats.Length; i++) {
            loadedData.stats[i].LoadScope (scope);
        }

		if (callOnLoad != null) {
            callOnLoad (loadedData);
        }
    }

    public void OnDataSaved(int requestID)
    {
        if (callOnSave != null) {
            callOnSave ();
        }
    }

    /// <summary>
    /// Adds one to the count of every player in this slot.
    /// </summary>
    public void IncreaseSessionsPlayed () {
        for (int i = 0; i < stats.Length; i++) {
            stats[i].sessionsPlayed++;
        }
    }

    protected void FillStats () {
        for (int i = 0; i < stats.Length; i++) {
            CharacterStatistics stat = stats[i];

            if (stat.IsNotAssignedToPlayer()) {
                stats[i] = StatisticsManager.instance.GlobalStatisticsForPlayer(i + 1);
            }
        }
    }

    public float totalSessionTime {
        get {
            return mTotalSessionTime;
        }

        protected set {
            mTotalSessionTime = value;
        }
    }

    public float totalInGameTime {
        get {
            return mTotalInGameTime;
        }

        protected set {
            mTotalInGameTime = value;
        }
    }

    /// <summary>
    /// Both totals only grow in memory here; they reach storage on the next SaveData.
    /// </summary>
    public void AddSessionTime (float time) {
        totalSessionTime += time;
    }

    public void AddInGameTime (float time) {
        totalInGameTime += time;
    }

    #endregion
}

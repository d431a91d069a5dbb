/*
 * Returns shared game state to a fresh-game baseline, from Awake, Start or both depending on the
 * inspector flags, and can start a new session right after. The static ResetAllData clears the
 * session prefs and sets the in-game clock and every army back to time scale 1. It then asks each
 * manager that currently exists to reset its data; a manager that is not available is skipped
 * rather than created.
 */
using System.Collections.Generic;
using UnityEngine;


public class ResetPreviousGameData : MonoBehaviour
{
    #region Inspector Variables

    /// <summary>
    /// When both this and restartOnStart are set, the reset runs twice: once in Awake and again in
    /// Start.
    /// </summary>
    public bool restartOnAwake;
    public bool restartOnStart = true;
    public bool startNewSessionOnLoad;

    #endregion


    #region Unity Methods

    void Awake () {
        if (restartOnAwake) {
            ResetData();
        }
    }


    void Start () {
        if (restartOnStart) {
            ResetData();
        }
    }

    #endregion



    public void ResetData () {
        ResetAllData();

        // Runs after the reset, so the new session begins from cleared data.
        if (startNewSessionOnLoad) {
            StartSession();
        }
    }

    public void EndCurrentSession () {
        if (GameSessionManager.instanceAvailable) {
            GameSessionManager.instance.EndCurrentSession ();
        }
    }

    public static void ResetAllData () {
        SessionPlayerPrefs.ResetData();

        InGameTime.CheckInstance();

        // Time scale 1 restores normal speed on the global clock; the loop below does the same for
        // each non-null army and skips null entries.
        InGameTime.timeScale = 1;

        List<Army> armiesList = Army.armies;
        if (armiesList != null) {
            for (int i = 0; i < armiesList.Count; i++) {
                Army army = armiesList[i];

                if (army != null) {
                    army.timeScale = 1;
                }
            }
        }

        CharacterInventory.ResetData ();

        if (CharacterDataManager.instanceAvailable) {
            CharacterDataManager.instance.ResetData ();
        }

        if (PerksManager.instanceAvailable) {
            PerksManager.instance.ResetData ();
        }

        if (MissionManager.instanceAvailable) {
            MissionManager.instance.ResetData ();
        }

        if (InfestationManager.instanceAvailable) {
            InfestationManager.instance.ResetData ();
        }

        if (GameSessionManager.instanceAvailable) {
            GameSessionManager.instance.ResetData ();
        }

        CityDecorator.ResetData ();
    }

    /// <summary>
    /// Reads each manager's instance property, then has the statistics manager create stat slots
    /// for this player ID and every lower ID.
    /// </summary>
    public static void InitializeAllSystems (int playerID) {
        CharacterDataManager characterDataManager = CharacterDataManager.instance;
        PerksManager perksManager = PerksManager.instance;
        MissionManager missionManager = MissionManager.instance;
        InfestationManager infestationManager = InfestationManager.instance;
        GameSessionManager gameSessionManager = GameSessionManager.instance;
        StatisticsManager statisticsManager = StatisticsManager.instance;

        StatisticsManager.instance.LoadStatisticsForPlayer(playerID);
    }

    public static void StartSession () {
        GameSessionManager.instance.StartNewSession (GameMode.LoadFromPrefs, string.Empty);
    }
}

/*
 * Keeps one persistent manager object that copies each player's money, experience, level and
 * health into CharacterData records before a scene loads, pushes them back onto the players
 * afterward, and tracks the lives left in the session. Awake keeps the first instance across scene
 * loads and destroys any later copy. The kept instance snapshots players in OnLevelWillLoad and
 * restores them in Awake, Start and every sceneLoaded callback. The lives count is set per game
 * mode when a session starts and is changed through ModifyLives. When ModifyLives removes a life,
 * its death flag makes the next snapshot store full health instead of current health.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Handles all players data that needs to persist between scenes. It also keeps track of the player lives.
/// </summary>
public class CharacterDataManager : MonoBehaviour
{
    /// <summary>
    /// Inspector pairing of a game mode with the number of lives a session in that mode starts
    /// with.
    /// </summary>
    [System.Serializable]
    public struct GameModeToLives
    {
        public GameMode gameMode;
        public int lives;
    }

    [SerializeField] protected CharacterPersistentData defaultData;
    /// <summary>
    /// Read by OnSessionStarted; a mode with no entry here starts with zero lives.
    /// </summary>
    [SerializeField] protected GameModeToLives[] modesToLives = new GameModeToLives[0];

    /// <summary>
    /// Set by ModifyLives, read by SavePlayerData and cleared at the end of OnLevelWillLoad, so it
    /// affects only one snapshot pass.
    /// </summary>
    protected bool shouldRestorePlayersAfterDeath;
    protected static CharacterDataManager mInstance;
    protected int currentLives = 2;

    /// <summary>
    /// Holds one record per player id; every lookup takes the first record whose playerID matches.
    /// </summary>
    protected List<CharacterData> playersToData = new List<CharacterData>();

    /// <summary>
    /// Reference to the instance of the game data manager.
    /// </summary>
    public static CharacterDataManager instance
    {
        get
        {
            // Creates the manager from a Resources prefab on first access; the value returned is
            // whatever mInstance holds afterward, which the new object's Awake assigns.
            if (mInstance == null)
            {
                GameObject.Instantiate(Resources.Load("CharacterDataManager"));
            }

            return mInstance;
        }

        protected set
        {
            mInstance = value;
        }
    }

    /// <summary>
    /// Used to check for an available instance before trying to access it (which would throw an error on logs).
    /// </summary>
    public static bool instanceAvailable
    {
        get
        {
            return mInstance != null;
        }
    }

    /// <summary>
    /// Retrieves the stored data for a player.
    /// </summary>
    /// <param name="playerId"></param>
    /// <returns>A CharacterData instance</returns>
    public static CharacterData DataForPlayer(int playerId, PlayerActionManager.PlayerScope scope)
    {
        // Unlike the instance property, this never creates the manager, and returns null when none
        // exists.
        if (!instanceAvailable)
        {
            return null;
        }

        CharacterData playerData = null;

        for (int i = 0; i < instance.playersToData.Count; i++)
        {
            playerData = instance.playersToData[i];

            if (playerData.playerID == playerId)
            {
                // An existing record is switched to the requested scope before it is returned.
                playerData.LoadScope(scope);
                return playerData;
            }
        }

        PlayerActionManager player = PlayerActionManager.GetPlayerForID(playerId);

        if (player == null)
        {
            return null;
        }

        // With no defaults asset, the new record is a snapshot of the player's current state;
        // otherwise it starts as a copy of the defaults, and RestorePlayer then pushes those
        // defaults onto the player.
        if (instance.defaultData == null)
        {
            playerData = instance.SavePlayerData(new CharacterData(), player);
            instance.playersToData.Add(playerData);
        }
        else
        {
            playerData = new CharacterData(instance.defaultData.data);
            playerData.playerID = player.playerID;
            instance.playersToData.Add(playerData);
            // RestorePlayer loads the player's own scope on the record; the LoadScope call below
            // then switches it to the requested scope.
            instance.RestorePlayer(player);
        }
        
        playerData.LoadScope(scope);
        return playerData;
    }

    void Awake()
    {
        // Only the first instance persists and listens for level loads; a later copy destroys
        // itself before subscribing to anything.
        if (mInstance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            UISceneLoader.willLoadListeners += OnLevelWillLoad;
        }
        else if (mInstance != this)
        {
            Destroy(gameObject);
            return;
        }

        // Players are restored here, again in Start and after each scene load, so players that
        // appear at any of those points receive their saved state.
        GameSessionManager.startListeners += OnSessionStarted;
        SceneManager.sceneLoaded += OnSceneLoaded;
        Initialize();
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        Initialize();
    }

    void Start()
    {
        Initialize();
    }

    void OnDestroy()
    {
        if (mInstance == this)
        {
            instance = null;
        }

        SceneManager.sceneLoaded -= OnSceneLoaded;
        GameSessionManager.startListeners -= OnSessionStarted;
        UISceneLoader.willLoadListeners -= OnLevelWillLoad;
    }

    protected void OnSessionStarted(GameMode gameMode)
    {
        // Reset first so that a mode with no entry ends at zero lives; if several entries match,
        // the last one wins.
        currentLives = 0;

        foreach (GameModeToLives modeToLive in modesToLives)
        {
            if (modeToLive.gameMode == gameMode)
            {
                currentLives = modeToLive.lives;
            }
        }
    }

    protected void Initialize()
    {
        foreach (PlayerActionManager player in PlayerActionManager.GetPlayers())
        {
            RestorePlayer(player);
        }
    }

    protected void RestorePlayer(PlayerActionManager player)
    {
        if (player == null)
        {
            return;
        }

        for (int i = 0; i < playersToData.Count; i++)
        {
            CharacterData playerData = playersToData[i];

            if (playerData.playerID == player.playerID)
            {
                // Fields are copied only from the first matching record; a player with no record
                // keeps its current state.
                playerData.LoadScope(player.scope);
                player.savedMoney = playerData.savedMoney;
                player.SetMoneyDirectly(playerData.money, false, false);
                player.xpIncrementPerLevel = playerData.xpIncrementPerLevel;
                player.xpFactorPerLevel = playerData.xpFactorPerLevel;
                player.xpNextLevel = playerData.xpNextLevel;
                player.xpPreviousLevel = playerData.xpPreviousLevel;
                player.xp = playerData.xp;
                player.currentLevel = playerData.currentLevel;
                player.currentMaxLevel = playerData.currentMaxLevel;

                Damageable characterDamageable = player.damageable;

                if (characterDamageable != null)
                {
                    // A stored initialHealth of zero or less leaves the Damageable's own value
                    // untouched.
                    if (playerData.initialHealth > 0)
                    {
                        characterDamageable.initialHealth = playerData.initialHealth;
                    }

                    // A stored health of zero, as a dead player would have, is replaced by a full
                    // heal to initialHealth.
                    if (playerData.health > 0)
                    {
                        characterDamageable.SetCurrentHealth(playerData.health);
                    }
                    else
                    {
                        characterDamageable.SetCurrentHealth(characterDamageable.initialHealth);
                    }
                }

                break;
            }
        }
    }

    protected void OnLevelWillLoad()
    {
        foreach (PlayerActionManager player in PlayerActionManager.GetPlayers())
        {
            if (player == null)
            {
                continue;
            }

            int pDataCount;

            // The counter is declared outside the loop so it can be checked afterward: it equals
            // Count only when no record matched, and then a new record is added below.
            for (pDataCount = 0; pDataCount < playersToData.Count; pDataCount++)
            {
                CharacterData playerData = playersToData[pDataCount];

                if (playerData.playerID == player.playerID)
                {
                    playersToData[pDataCount] = SavePlayerData(playerData, player);
                    break;
                }
            }

            if (pDataCount == playersToData.Count)
            {
                playersToData.Add(SavePlayerData(new CharacterData(), player));
            }
        }

        // Cleared only after every player has been saved, so a life lost earlier restores full
        // health across this single load.
        shouldRestorePlayersAfterDeath = false;
    }

    /// <summary>
    /// Retrieves the number of lives left.
    /// </summary>
    /// <returns>An integer representing the number of lives left</returns>
    public int LivesLeft()
    {
        return currentLives;
    }

    /// <summary>
    /// Adds or subtracts the gives amount to the number of lives left.
    /// </summary>
    /// <param name="amount"></param>
    public void ModifyLives(int amount)
    {
        // True only when a life is removed while some remain; any gain, or a loss at zero lives,
        // clears it. Example: with 1 life and amount -1 the flag is set and 0 lives remain; a
        // further -1 clears the flag and lives stay at 0.
        shouldRestorePlayersAfterDeath = (currentLives > 0 && amount < 0);
        currentLives += amount;
        currentLives = Mathf.Max(0, currentLives);
    }

    protected CharacterData SavePlayerData(CharacterData playerData, PlayerActionManager player)
    {
        if (player == null)
        {
            return playerData;
        }

        playerData.LoadScope(player.scope);
        playerData.money = player.money;
        playerData.savedMoney = player.savedMoney;
        playerData.xp = player.xp;
        playerData.xpNextLevel = player.xpNextLevel;
        playerData.xpPreviousLevel = player.xpPreviousLevel;
        playerData.xpIncrementPerLevel = player.xpIncrementPerLevel;
        playerData.xpFactorPerLevel = player.xpFactorPerLevel;
        playerData.currentLevel = player.currentLevel;
        playerData.currentMaxLevel = player.currentMaxLevel;
        playerData.playerID = player.playerID;

        Damageable playerDamageable = player.damageable;

        if (playerDamageable != null)
        {
            // After a lost life the snapshot stores full health, so the player comes back healed
            // in the next scene.
            if (shouldRestorePlayersAfterDeath)
            {
                playerData.health = playerDamageable.initialHealth;
            }
            else
            {
                playerData.health = playerDamageable.health;
            }

            playerData.initialHealth = playerDamageable.initialHealth;
        }

        return playerData;
    }

    /// <summary>
    /// Drops every saved record; the lives count is left unchanged.
    /// </summary>
    public void ResetData()
    {
        playersToData.Clear();
    }

    public static void RestorePlayerData(PlayerActionManager player)
    {
        if (!instanceAvailable)
        {
            return;
        }

        // Creates the player's record if it is missing, so RestorePlayer has something to apply.
        DataForPlayer(player.playerID, player.scope);
        instance.RestorePlayer(player);
    }
}

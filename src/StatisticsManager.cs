/*
 * Collects per-player gameplay statistics in three tiers held by one persistent singleton: mission
 * stats filled by gameplay events, session stats that sum finished missions, and global stats that
 * sum sessions. Each tier is an array indexed by player ID minus one, and the three grow together
 * the first time an ID is used. At level end, or on a DEAD goal result, mission stats receive the
 * result and are added into the session; the next scene load clears them, adding them only if that
 * has not happened yet. SaveGameData later folds session into global and clears the lower tiers.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;


public class StatisticsManager : MonoBehaviour
{
    /// <summary>
    /// Made on first access by the getter, which creates a new GameObject; Awake on that component
    /// finds no instance yet, keeps it and marks it to survive scene loads.
    /// </summary>
    protected static StatisticsManager mInstance;
    public static StatisticsManager instance {
        get {
            if (mInstance == null) {
                GameObject go = new GameObject("StatisticsManager");
                mInstance = go.AddComponent<StatisticsManager>();
            }

            return mInstance;
        }

        protected set {
            mInstance = value;
        }
    }

    /// <summary>
    /// The three arrays are kept the same length; GenerateStatsForPlayerID checks only the mission
    /// array and grows all three.
    /// </summary>
    protected CharacterStatistics[] missionPlayerStatistics = new CharacterStatistics[0];
    protected CharacterStatistics[] sessionPlayerStatistics = new CharacterStatistics[0];
    protected CharacterStatistics[] globalPlayerStatistics = new CharacterStatistics[0];
    // Set once OnLevelEnded has added the mission stats to the session, so the next scene load does not add them again.
    protected bool missionStatsCombined;

    /// <summary>
    /// Links each subscribed weapon to its owner's mission stats object so weapon events know whom
    /// to credit; lookups take the first pair with a matching weapon.
    /// </summary>
    protected Pair<Weapon, CharacterStatistics>[] weaponsToStatistics = new Pair<Weapon, CharacterStatistics>[0];


    /// <summary>
    /// Public accessors go through instance, so they act on the singleton's arrays whichever object
    /// they are called on, and they create missing slots first; e.g. player 2 reads index 1.
    /// </summary>
    public CharacterStatistics MissionStatisticsForPlayer (int playerID) {
        instance.GenerateStatsForPlayerID (playerID);
        return instance.missionPlayerStatistics[playerID - 1];
    }

    public CharacterStatistics SessionStatisticsForPlayer (int playerID) {
        instance.GenerateStatsForPlayerID (playerID);
        return instance.sessionPlayerStatistics[playerID - 1];
    }

    /// <summary>
    /// Builds a new object holding session plus mission values, leaving both tiers unchanged; if
    /// either is null the other is returned as is.
    /// </summary>
    public CharacterStatistics CurrentSessionStatisticsForPlayer (int playerID) {
        CharacterStatistics global = SessionStatisticsForPlayer(playerID);
        CharacterStatistics mission = MissionStatisticsForPlayer(playerID);
        if (global == null) {
            return mission;
        } else
        if (mission == null) {
            return global;
        }

        CharacterStatistics current = new CharacterStatistics(global.player);
        current.Append(global);
        current.Append(mission);

        return current;
    }

    public CharacterStatistics GlobalStatisticsForPlayer (int playerID) {
        instance.GenerateStatsForPlayerID (playerID);
        return instance.globalPlayerStatistics[playerID - 1];
    }

    public void LoadStatisticsForPlayer (int playerID) {
        instance.GenerateStatsForPlayerID(playerID);
    }

    /// <summary>
    /// Hands out the manager's own array, not a copy, so changes through the caller's reference
    /// affect the global tier.
    /// </summary>
    public void LoadGlobalStatistics (out CharacterStatistics[] stats) {
        stats =  instance.globalPlayerStatistics;
    }

    public void RestoreGlobalStatistics (CharacterStatistics[] stats) {
        foreach (var st in stats) {
            RestoreGlobalStatisticsForPlayer(st);
        }
    }

    /// <summary>
    /// Unassigned entries are skipped; any other replaces the slot of its player ID, growing the
    /// arrays first when needed.
    /// </summary>
    public void RestoreGlobalStatisticsForPlayer (CharacterStatistics stats) {
        if (stats.IsNotAssignedToPlayer()) return;

        int playerID = stats.playerID;

        instance.GenerateStatsForPlayerID(playerID);
        instance.globalPlayerStatistics[playerID - 1] = stats;
    }

    /// <summary>
    /// Adds mission into session, then session into global, without clearing either;
    /// ResetSessionStatistics has to follow or the next combine counts the same values again.
    /// </summary>
    public void CombineGlobalStats () {
        instance.CombineSessionStats();
        instance.InstanceCombineGlobalWithSessionStats();
    }

    /// <summary>
    /// Global stats are kept; only session and mission entries are reset.
    /// </summary>
    public void ResetSessionStatistics () {
        for (int i = 0; i < instance.sessionPlayerStatistics.Length; i++) {
            instance.sessionPlayerStatistics[i].Reset();
        }

        for (int i = 0; i < instance.missionPlayerStatistics.Length; i++) {
            instance.missionPlayerStatistics[i].Reset();
        }
    }


    #region Loading

    void Awake () {
        // A second manager removes only its component and returns before subscribing to scene
        // loads.
        if (mInstance == null) {
            instance = this;
            DontDestroyOnLoad(gameObject);
        } else {
            Destroy(this);
            return;
        }

        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    protected void OnSceneLoaded (Scene scene, LoadSceneMode mode) {
        // Each scene load closes the previous mission's stats and then rebinds to the new scene's
        // LevelManager.
        CombineSessionStats();
        Initialize();
    }


    void Start () {
        // Players already present are subscribed directly here, and later joiners through the
        // joined event.
        PlayerActionManager.playerJoinedListeners += SubscribeToPlayer;
        PlayerActionManager[] players = PlayerActionManager.GetPlayers();
        for (int i = 0; i < players.Length; i++) {
            SubscribeToPlayer (players[i]);
        }

        Troop.defeatedListeners += OnTroopDead;

        Initialize();
    }

    protected void Initialize () {
        // Without a LevelManager no level start, end or goal result is tracked in this scene.
        if (!LevelManager.instanceAvailable) return;

        LevelManager levelManager = LevelManager.instance;
        // Removing each handler before adding it keeps a single subscription even though
        // Initialize runs from both Start and OnSceneLoaded.
        levelManager.endListeners -= OnLevelEnded;
        levelManager.endListeners += OnLevelEnded;

        levelManager.goalResultListeners -= OnMissionEnded;
        levelManager.goalResultListeners += OnMissionEnded;

        levelManager.startListeners -= OnLevelStarted;
        levelManager.startListeners += OnLevelStarted;
    }

    void OnDestroy () {
        // A duplicate being destroyed returns here so it does not unhook the live singleton's
        // subscriptions.
        if (mInstance == this) {
            instance = null;
        } else {
            return;
        }

        SceneManager.sceneLoaded -= OnSceneLoaded;

        if (LevelManager.instanceAvailable) {
            LevelManager levelManager = LevelManager.instance;
            levelManager.endListeners -= OnLevelEnded;
            levelManager.goalResultListeners -= OnMissionEnded;
            levelManager.startListeners -= OnLevelStarted;
        }

        PlayerActionManager.playerJoinedListeners -= SubscribeToPlayer;
        PlayerActionManager[] players = PlayerActionManager.GetPlayers();
        for (int i = 0; i < players.Length; i++) {
            UnsubscribeFromPlayer(players[i]);
        }

        Troop.defeatedListeners -= OnTroopDead;

        for (int i = 0; i < weaponsToStatistics.Length; i++) {
            Weapon weapon = weaponsToStatistics[i].First;

            if (weapon != null) {
                weapon.attackListeners -= OnPlayerUsedWeapon;
                weapon.damageListeners -= OnPlayerCausedDamage;
            }
        }
    }


    public void OnLevelStarted () {
        PlayerActionManager.PlayerScope playerScope = MissionManager.instance.currentScope;

        Mission mission = MissionManager.instance.currentMission;
        // When no mission is current the type value 0 is used.
        Mission.MissionType missionType = 0;
        if (mission != null) {
            missionType = mission.missionType;
        }

        // Mission stats restart for the new level; session and global stats only switch scope.
        for (int j = 0; j < missionPlayerStatistics.Length; j++) {
            var mps = missionPlayerStatistics[j];
            mps.Reset ();

            mps.LoadScope (playerScope);
            mps.MissionStarted(missionType);
        }

        for (int i = 0; i < sessionPlayerStatistics.Length; i++) {
            sessionPlayerStatistics[i].LoadScope (playerScope);
        }

        for (int i = 0; i < globalPlayerStatistics.Length; i++) {
            globalPlayerStatistics[i].LoadScope(playerScope);
        }
    }

    /// <summary>
    /// Records the result into each player's mission stats, then adds those to session stats.
    /// Mission stats are not cleared here; the next scene load clears them without adding them again.
    /// </summary>
    public void OnLevelEnded (LevelManager levelManager, LevelManager.CompletionType completionType = LevelManager.CompletionType.SUCCESS) {
        MissionManager manager = MissionManager.instance;

        Mission mission = manager.currentMission;
        Mission.MissionType missionType = 0;
        if (mission != null) {
            missionType = mission.missionType;
        }

        LevelRules levelRules = levelManager.levelRules;
        float time = manager.missionTime;
        bool isPerfectScore = false;

        if (levelRules != null) {
            isPerfectScore = levelRules.IsPerfectScore();
        }

        for (int i = 0; i < missionPlayerStatistics.Length; i++) {
            var mps = missionPlayerStatistics[i];

            // Score stays 0, and the perfect flag false, when the level has no rules.
            int score = 0;
            if (levelRules != null) {
                score = levelRules.ScoreByPlayer(mps.player);
            }

            mps.AddMissionResult(missionType, completionType, time, score, isPerfectScore);

            // The session entry is read at the same index, relying on the arrays having equal
            // length.
            var sps = sessionPlayerStatistics[i];
            sps.Append(mps);
        }
        missionStatsCombined = true;
    }

    public void OnMissionEnded (LevelManager levelManager, LevelManager.CompletionType completionType = LevelManager.CompletionType.SUCCESS) {
        // Only a DEAD result from the goal result event records the mission here; other results
        // return at once.
        if (completionType != LevelManager.CompletionType.DEAD) {
            return;
        }

        OnLevelEnded(levelManager, completionType);
    }

    protected void GenerateStatsForPlayerID (int playerID) {
        // Returns at once when the mission array already covers the ID; e.g. length 3 and ID 2
        // does nothing, while length 1 and ID 3 adds entries for IDs 2 and 3 to all three tiers.
        if (missionPlayerStatistics.Length >= playerID) return;

        FillStats(ref missionPlayerStatistics, playerID);
        FillStats(ref sessionPlayerStatistics, playerID);
        FillStats(ref globalPlayerStatistics, playerID);
    }


    protected void FillStats (ref CharacterStatistics[] stats, int playerID) {
        PlayerActionManager currentPlayer = null;

        // Copies the existing entries, pads with new stats built from each next ID's player until
        // the list reaches playerID, then replaces the array reference; existing entry objects
        // carry over, so references held elsewhere stay valid.
        List<CharacterStatistics> sh = new List<CharacterStatistics>(stats);

        while (sh.Count < playerID - 1) {
            currentPlayer = PlayerActionManager.GetPlayerForID (sh.Count + 1);
            sh.Add (new CharacterStatistics(currentPlayer));
        }

        currentPlayer = PlayerActionManager.GetPlayerForID (sh.Count + 1);

        if (sh.Count < playerID) {
            sh.Add (new CharacterStatistics(currentPlayer));
        }

        stats = sh.ToArray();
    }

    protected void InstanceCombineGlobalWithSessionStats () {
        // Pairs entries by index, so the session array must be at least as long as the global one.
        for (int i = 0; i < globalPlayerStatistics.Length; i++) {
            globalPlayerStatistics[i].Append(sessionPlayerStatistics[i]);
        }
    }

    protected void CombineSessionStats () {
        for (int i = 0; i < missionPlayerStatistics.Length; i++) {
            var mps = missionPlayerStatistics[i];

            // Mission stats already added by OnLevelEnded are only reset here.
            if (!missionStatsCombined) {
                sessionPlayerStatistics[i].Append(mps);
            }

            mps.Reset();
        }
        missionStatsCombined = false;
    }

    protected void AddWeaponForPlayer (Weapon weapon, PlayerActionManager player) {
        if (weapon == null || player == null) return;

        // The pair keeps the object in the player's mission slot at this moment.
        List<Pair<Weapon, CharacterStatistics>> list = new List<Pair<Weapon, CharacterStatistics>>(weaponsToStatistics);

        list.Add (new Pair<Weapon, CharacterStatistics>(weapon, missionPlayerStatistics[player.playerID - 1]));
        weaponsToStatistics = list.ToArray();

        // Unsubscribing before subscribing keeps one handler per event if the same weapon is added
        // again, though the list then holds an extra pair.
        weapon.damageListeners -= OnPlayerCausedDamage;
        weapon.attackListeners -= OnPlayerUsedWeapon;

        weapon.damageListeners += OnPlayerCausedDamage;
        weapon.attackListeners += OnPlayerUsedWeapon;
    }

    protected void RemoveWeaponForPlayer (Weapon weapon, PlayerActionManager player) {
        if (weapon == null || player == null) return;

        List<Pair<Weapon, CharacterStatistics>> list = new List<Pair<Weapon, CharacterStatistics>>(weaponsToStatistics);

        // Only the first pair for this weapon is dropped.
        for (int i = 0; i < list.Count; i++) {
            Pair<Weapon, CharacterStatistics> pair = list[i];

            if (pair.First == weapon) {
                list.RemoveAt(i);
                break;
            }
        }

        weaponsToStatistics = list.ToArray();

        weapon.damageListeners -= OnPlayerCausedDamage;
        weapon.attackListeners -= OnPlayerUsedWeapon;
    }


    protected void SubscribeToPlayer (PlayerActionManager player){
        if (player == null) return;

        // Slots are created before indexing, so a player with a new ID can join at any time.
        GenerateStatsForPlayerID(player.playerID);

        var stats = missionPlayerStatistics[player.playerID - 1];
        if (stats != null) {
            // Ties the mission stats to this player object, which OnTroopDead compares with a
            // troop's last attacker.
            stats.player = player;
        }

        player.moneyListeners += OnPlayerGotMoney;
        player.weaponAcquiredListeners += OnPlayerPickedWeapon;

        WeaponAttackTriggerer trigger = player.basicWeaponTriggerer;
        if (trigger != null) {
            AddWeaponForPlayer(trigger.weapon, player);
        }

        trigger = player.specialWeaponTriggerer;
        if (trigger != null) {
            AddWeaponForPlayer(trigger.weapon, player);
        }

        trigger = player.supportWeaponTriggerer;
        if (trigger != null) {
            AddWeaponForPlayer(trigger.weapon, player);
        }

        // Auxiliary weapons are tracked the same way as the three main ones.
        for (int i = 0; i < player.auxiliarTriggerers.Count; i++) {
            trigger = player.auxiliarTriggerers[i];
            if (trigger != null) {
                AddWeaponForPlayer(trigger.weapon, player);
            }
        }

        Damageable damageable = player.damageable;
        if (damageable != null) {
            damageable.listeners += OnPlayerDead;
            damageable.listenersDamage += OnPlayerDamaged;
        }
    }

    protected void UnsubscribeFromPlayer (PlayerActionManager player) {
        if (player == null) return;

        player.weaponAcquiredListeners -= OnPlayerPickedWeapon;
        player.moneyListeners -= OnPlayerGotMoney;

        WeaponAttackTriggerer trigger = player.basicWeaponTriggerer;
        if (trigger != null) {
            RemoveWeaponForPlayer(trigger.weapon, player);
        }

        trigger = player.specialWeaponTriggerer;
        if (trigger != null) {
            RemoveWeaponForPlayer(trigger.weapon, player);
        }

        trigger = player.supportWeaponTriggerer;
        if (trigger != null) {
            RemoveWeaponForPlayer(trigger.weapon, player);
        }

        for (int i = 0; i < player.auxiliarTriggerers.Count; i++) {
            trigger = player.auxiliarTriggerers[i];
            if (trigger != null) {
                RemoveWeaponForPlayer(trigger.weapon, player);
            }
        }

        Damageable damageable = player.damageable;
        if (damageable != null) {
            damageable.listeners -= OnPlayerDead;
            damageable.listenersDamage -= OnPlayerDamaged;
        }
    }


    protected void OnPlayerDead (Damageable damaged) {
        Transform killer = damaged.lastAttacker;

        // A killer with a Troop component counts as its troop type; otherwise a player killer is
        // looked up, and any other killer adds only to the death count.
        Troop killerTroop = null;
        PlayerActionManager killerPlayer = null;
        if (killer != null) {
            killerTroop = killer.GetComponent<Troop>();

            if (killerTroop == null){
                killerPlayer = killer.GetComponent<PlayerActionManager>();
            }
        }

        // Only the first player whose damageable matches is charged.
        for (int i = 0; i < missionPlayerStatistics.Length; i++) {
            var stats = missionPlayerStatistics[i];

            if (stats.damageable == damaged) {
                stats.deaths++;

                if (killerTroop != null) {
                    TroopType killerType = killerTroop.type;

                    stats.killers.AddIntValue(killerType, 1);
                    stats.lastKiller = (int)killerType;
                } else if(killerPlayer != null){
                    // Player killers are stored under the negative player ID cast to TroopType,
                    // e.g. player 2 is recorded as -2.
                    stats.killers.AddIntValue((TroopType)(-killerPlayer.playerID), 1);
                    stats.lastKiller = -killerPlayer.playerID;
                }

                break;
            }
        }
    }

    protected void OnPlayerDamaged (Damageable damaged, int amount, Vector3 impactPoint, Vector3 damageDirection) {
        // Zero damage is ignored; damage from a non-troop still adds to health lost but to no
        // damager entry.
        if (amount == 0) return;

        Transform attacker = damaged.lastAttacker;

        Troop attackingTroop = null;
        if (attacker != null) {
            attackingTroop = attacker.GetComponent<Troop>();
        }

        for (int i = 0; i < missionPlayerStatistics.Length; i++) {
            var stats = missionPlayerStatistics[i];

            if (stats.damageable == damaged) {
                stats.healthLost += amount;

                if (attackingTroop != null) {
                    missionPlayerStatistics[i].damagers.AddIntValue(attackingTroop.type, amount);
                }

                break;
            }
        }
    }

    protected void OnPlayerGotMoney (PlayerActionManager player, int amount) {
        if (amount == 0 || player == null) return;

        // Money had after the mission stats went into the session (the rewards) goes to the session itself.
        var stats = (missionStatsCombined ? sessionPlayerStatistics : missionPlayerStatistics)[player.playerID - 1];
        // Positive amounts count as money earned; a negative amount adds its size to moneySpent,
        // e.g. -50 adds 50.
        if (amount > 0) {
            stats.money += amount;
        } else {
            stats.moneySpent -= amount;
        }
    }

    protected void OnPlayerPickedWeapon (PlayerActionManager player, WeaponAttackTriggerer newWeaponTriggerer, WeaponItemOnSale.WeaponRole role) {
        if (player == null) return;

        // A pick counts once and starts tracking the new weapon's attacks and damage for this
        // player.
        var stats = missionPlayerStatistics[player.playerID - 1];
        stats.weaponsPicked++;

        if (newWeaponTriggerer.weapon != null) {
            AddWeaponForPlayer(newWeaponTriggerer.weapon, player);
        }
    }

    protected void OnPlayerCausedDamage (Weapon weapon, Damageable damageable, int amount) {
        if (amount == 0) return;

        CharacterStatistics stats = null;

        // The first pair for this weapon gives the stats to credit.
        for (int i = 0; i < weaponsToStatistics.Length; i++) {
            if (weaponsToStatistics[i].First == weapon) {
                stats = weaponsToStatistics[i].Second;
                break;
            }
        }

        // Damage is summed per weapon type.
        stats.damagesPerWeaponType.AddIntValue(weapon.type, amount);
    }

    protected void OnPlayerUsedWeapon (Weapon weapon, float chargedRatio) {
        CharacterStatistics stats = null;

        for (int i = 0; i < weaponsToStatistics.Length; i++) {
            if (weaponsToStatistics[i].First == weapon) {
                stats = weaponsToStatistics[i].Second;
                break;
            }
        }

        // Attacks from weapons never linked to a player are ignored.
        if (stats == null) return;

        stats.attacksDone++;
    }

    protected void OnTroopDead (Troop troop) {
        Damageable troopDamageable = troop.damageable;

        if (troopDamageable == null) return;

        for (int i = 0; i < missionPlayerStatistics.Length; i++) {
            CharacterStatistics stats = missionPlayerStatistics[i];

            var playerDamagable = stats.player;

            // The kill goes to the first player whose transform was the troop's last attacker.
            if (playerDamagable != null && playerDamagable.transform == troopDamageable.lastAttacker) {
                stats.kills.AddIntValue (troop.type, 1);
                break;
            }
        }
    }
    #endregion
}

/*
 * Keeps a static registry of armies and, when a team or its opponent is asked for and none is
 * registered, creates a bare army object for it. Each army tracks its live troops and damageables
 * by listening to global troop creation, troop defeat and player spawn events, and keeps only
 * those that belong to its own army or team. Its Update and LateUpdate drive each live troop's
 * custom update with a per-army time scale. Troops are handed back to TroopManager when the army
 * is destroyed or a scene is about to load.
 */
using System.Collections.Generic;
using UnityEngine;

public class Army : MonoBehaviour {

    #region handling

    /// <summary>
    /// Created lazily by the armies getter, so read it through that property and it is never null.
    /// </summary>
    protected static List<Army> mArmies;

    public static List<Army> armies {
        get {
            if (mArmies == null) {
                mArmies = new List<Army>(0);
            }
            return mArmies;
        }
    }

    /// <summary>
    /// Returns the first registered army whose team differs from teamID, skipping Independent
    /// armies. If there is none, a new one is created: BadBoys opposes either player team, and
    /// Player1 opposes any other team. For example, with only a Player1 army registered,
    /// GetOpposingArmy(Player1) creates and returns a BadBoys army.
    /// </summary>
    public static Army GetOpposingArmy(TeamID teamID) {
        if (armies.Count == 0) {
            if (teamID == TeamID.Player1 || teamID == TeamID.Player2) {
                return CreateArmy(TeamID.BadBoys);
            } else {
                return CreateArmy(TeamID.Player1);
            }
        }

        for (int i = 0; i < armies.Count; i++) {
            if (armies[i].teamID == TeamID.Independent) {
                continue;
            }
            if (armies[i].teamID != teamID) {
                return armies[i];
            }
        }

        if (teamID == TeamID.Player1 || teamID == TeamID.Player2) {
            return CreateArmy(TeamID.BadBoys);
        } else {
            return CreateArmy(TeamID.Player1);
        }
    }

    public static Army GetOpposingArmy(Army army) {
        if (army == null) {
            return null;
        }
        return GetOpposingArmy(army.teamID);
    }

    /// <summary>
    /// Only an exact team match is returned, and the earliest registered army wins if two share a
    /// team; otherwise a new army for that team is created.
    /// </summary>
    public static Army GetArmy(TeamID teamID) {
        if (armies.Count == 0) {
            return CreateArmy(teamID);
        }

        for (int i = 0; i < armies.Count; i++) {
            if (armies[i].teamID == teamID) {
                return armies[i];
            }
        }

        return CreateArmy(teamID);
    }

    /// <summary>
    /// AddComponent runs Awake at once, so the army is registered before teamID is assigned here
    /// and briefly carries the default BadBoys team.
    /// </summary>
    protected static Army CreateArmy(TeamID teamID) {
        var gameObject = new GameObject();
        var army = gameObject.AddComponent<Army>();
        army.teamID = teamID;
        return army;
    }

    #endregion

    /// <summary>
    /// Resolved once in Start and not refreshed afterward.
    /// </summary>
    public Army enemyArmy;
    public TeamID teamID = TeamID.BadBoys;
    public float timeScale = 1;
    /// <summary>
    /// The set gives fast membership checks and the list gives indexed random picks; AddDamageable
    /// and OnDamageableDead keep the two in step.
    /// </summary>
    public HashSet<Damageable> damageablesAlive = new HashSet<Damageable>();
    public List<Damageable> damageablesAliveList = new List<Damageable>(30);
    public List<Troop> troopsAliveList = new List<Troop>(30);

    /// <summary>
    /// Players that spawned before this army existed are picked up by scanning the current player
    /// list, because the spawn event only covers later spawns.
    /// </summary>
    private void Awake() {
        if (!armies.Contains(this)) {
            armies.Add(this);
        }
        Troop.creationListeners += OnTroopCreated;
        Troop.defeatedListeners += OnTroopDefeated;
        PlayerActionManager.playerSpawnedListeners += OnPlayerJoined;
        var players = PlayerActionManager.GetPlayers();
        foreach (var player in  players) {
            if (player.army == this) {
                OnPlayerJoined(player);
            }
        }
    }

    /// <summary>
    /// The enemy is looked up here rather than in Awake, so the teamID that CreateArmy assigns
    /// right after AddComponent is already in place.
    /// </summary>
    void Start() {
        UISceneLoader.willLoadListeners += OnSceneWillBeLoaded;
        enemyArmy = GetOpposingArmy(teamID);
    }

    /// <summary>
    /// Troops are unloaded only while TroopManager is available; otherwise that step is skipped and
    /// the list is kept.
    /// </summary>
    void OnDestroy() {
        if (TroopManager.instanceAvailable) {
            TroopManager.instance.UnloadTroopsFromList(troopsAliveList);
            troopsAliveList.Clear();
        }

        if (armies.Contains(this)) {
            armies.Remove(this);
        }

        Troop.creationListeners -= OnTroopCreated;
        Troop.defeatedListeners -= OnTroopDefeated;
        PlayerActionManager.playerSpawnedListeners -= OnPlayerJoined;

        UISceneLoader.willLoadListeners -= OnSceneWillBeLoaded;
    }

    protected void OnSceneWillBeLoaded() {
        if (TroopManager.instanceAvailable) {
            TroopManager.instance.UnloadTroopsFromList(troopsAliveList);
            troopsAliveList.Clear();
        }
    }

    /// <summary>
    /// Destroyed troops (null under Unity's comparison) are removed in place. A troop's update can
    /// shrink this list, for example through the defeat listener, so count tracks the size and the
    /// index is pulled back by however many entries vanished. With 5 troops, if troop 2's update
    /// removes two entries, difference is 2, count becomes 3 and i goes from 2 to 0 before the loop
    /// increments it.
    /// </summary>
    void Update() {
        float realTimeScale = timeScale * InGameTime.timeScale;
        int count = troopsAliveList.Count;
        for (int i = 0; i < troopsAliveList.Count; i++) {
            var troop = troopsAliveList[i];

            if (troop == null) {
                troopsAliveList.RemoveAt(i);
                i--;
                continue;
            }

            if (troop.enabled) {
                // The first argument is game delta time scaled by this army's timeScale; the
                // second is the combined army and global time scale.
                troop.UpdateCustom(InGameTime.deltaTime * timeScale, realTimeScale);
            }

            int difference = count - troopsAliveList.Count;
            count -= difference;
            if (difference > 0) {
                i -= difference;
            }
        }
    }

    /// <summary>
    /// Calls LateUpdateCustom on every remaining troop, enabled or not, after removing destroyed
    /// entries.
    /// </summary>
    void LateUpdate() {
        for (int i = 0; i < troopsAliveList.Count; i++) {
            var troop = troopsAliveList[i];

            if (troop == null) {
                troopsAliveList.RemoveAt(i);
                i--;
                continue;
            }

            troop.LateUpdateCustom();
        }
    }

    /// <summary>
    /// Every army receives every troop creation and keeps only its own. The damageable is added
    /// without subscribing because its removal comes through OnTroopDefeated instead.
    /// </summary>
    protected void OnTroopCreated(Troop troop) {
        if (troop.army != this) {
            return;
        }
        troopsAliveList.Add(troop);

        var damageable = troop.damageable;
        if (damageable != null) {
            AddDamageable(damageable, false);
        }
    }

    /// <summary>
    /// Called for defeats in any army; the membership checks make it a no-op for troops this army
    /// does not hold.
    /// </summary>
    protected void OnTroopDefeated(Troop troop) {
        OnDamageableDead(troop.damageable);

        if (troopsAliveList.Contains(troop)) {
            troopsAliveList.Remove(troop);
        }
    }

    protected void OnPlayerJoined(PlayerActionManager player) {
        if (player.army != this) {
            return;
        }
        AddDamageable(player.damageable);
    }

    /// <summary>
    /// Damageables from another team are ignored. With subscribe set, the army removes the
    /// damageable itself when that damageable's death event fires.
    /// </summary>
    public void AddDamageable(Damageable damageable, bool subscribe = true) {
        if (damageable.teamID != teamID) {
            return;
        }

        damageablesAlive.Add(damageable);
        damageablesAliveList.Add(damageable);

        if (subscribe) {
            damageable.listeners += OnDamageableDead;
        }
    }

    protected void OnDamageableDead(Damageable damageable) {
        if (damageablesAlive.Contains(damageable)) {
            damageablesAlive.Remove(damageable);
            damageablesAliveList.Remove(damageable);
        }
    }

    public Damageable RandomDamageable() {
        if (damageablesAliveList == null || damageablesAliveList.Count == 0) {
            return null;
        }

        // Random.Range with int arguments excludes the upper bound, so the index always stays
        // inside the list.
        return damageablesAliveList[Random.Range(0, damageablesAliveList.Count)];
    }

    internal bool ContainsTroop(Troop troop) {
        foreach (var otherTroop in troopsAliveList) {
            if (troop == otherTroop) {
                return true;
            }
        }
        return false;
    }

}

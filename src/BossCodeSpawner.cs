/*
 * Spawns a boss once the level starts, either right away if LevelManager reports it has already
 * started or through its start event. The boss code comes from the current mission's position hash
 * plus its id, made non-negative, and stays -1 when there is no mission. A RoomTroopSpawner gets
 * CreateBossWithCode; any other spawner gets CreateTroopWithCode.
 */
using UnityEngine;

public class BossCodeSpawner : MonoBehaviour {

    [SerializeField] protected TroopSpawner roomGenerator;
    [SerializeField] protected bool initializeOnLeveStarted = true;

    /// <summary>
    /// Nothing is scheduled if the flag is off or there is no LevelManager; in that case CreateBoss
    /// has to be called directly.
    /// </summary>
    protected void Start() {
        if (initializeOnLeveStarted) {
            var levelMgr = LevelManager.instance;
            if (levelMgr != null){
                bool alreadyStarted = levelMgr.started;
                if (!alreadyStarted) {
                    levelMgr.startListeners += OnLevelStarted;
                } else {
                    OnLevelStarted();
                }
            }
        }
    }

    protected void OnDestroy() {
        if (LevelManager.instanceAvailable) {
            var levelMgr = LevelManager.instance;
            levelMgr.startListeners -= OnLevelStarted;
        }
    }

    protected void OnLevelStarted() {
        CreateBoss();
    }

    public void CreateBoss() {
        int code = -1;
        if (MissionManager.instanceAvailable) {
            var mission = MissionManager.instance.currentMission;
            if (mission != null) {
                code = Mathf.Abs(mission.transform.position.HashToInt() + mission.missionId);
            }
        }
        Troop troop = null;
        // A plain as-cast, so a spawner of any other type falls through to the generic troop
        // creation.
        var roomTroopSpawner = roomGenerator as RoomTroopSpawner;
        if (roomTroopSpawner != null) {
            troop = roomTroopSpawner.CreateBossWithCode(code, true);
        } else {
            troop = roomGenerator.CreateTroopWithCode(code, true);
        }
    }

}

/*
 * Scores a clear-the-neighbourhood level by time and health. At level start it counts the
 * main-path rooms not yet cleared and derives the perfect-score time limit and the time scoring
 * range from that count. IsPerfectScore checks mission time and each player's health lost and
 * caches its answer, which IsPerfectScoreAtExit returns.
 */
using UnityEngine;
using GARNOVO;
using RangeAttribute = UnityEngine.RangeAttribute;

[CreateAssetMenu(menuName = "Level Rules/Score Clear neighbourhood")]
public class LevelRulesScoreClearNeighbourhood : ScriptableObject, LevelRulesScoreDelegate {

    [Header("Score names")]
    [SerializeField]
    protected LevelRulesScoreNaming scoreNaming;

    protected float maxTime;
    protected bool endedPerfect;

    [Header("Individual score factors")]
    [Tooltip("How many points depending on the time achieved")]
    [SerializeField]
    protected NumericPair scoresForTime = new NumericPair(100, 10);
    [Tooltip ("Min time taken = max score")]
    [SerializeField]
    protected NumericPair timeRangeForScore = new NumericPair(9, 25);
    /// <summary>
    /// Replaced at level start by timeRangeForScore scaled by the number of uncleared rooms.
    /// </summary>
    protected NumericPair timeRange = new NumericPair(15, 25);
    [Tooltip("How many points depending on the health lost")]
    [SerializeField]
    protected NumericPair scoresForHealth = new NumericPair(100, 10);
    [Tooltip ("Min damage = max score")]
    [SerializeField]
    protected NumericPair healthLostRange = new NumericPair(0, 50);

    [Header("Perfect score conditions")]
    [SerializeField]
    protected float maxHealthLost = 10;

    [Tooltip ("Maximum time allowed by room")]
    [SerializeField]
    protected float maxTimePerRoom = 12.5f;

    public void OnLevelStarted(LevelRules levelRules){
        RoomRandomBuilder roomsLevelBuilder = levelRules.levelBuilder as RoomRandomBuilder;
        Room[] rooms = null;
        if(roomsLevelBuilder != null){
            rooms = roomsLevelBuilder.mainPathRooms;
        }else{
            rooms = new Room[]{};
        }

        int normalRooms = 0;
        foreach (Room room in rooms) {
            if(room == null){
                continue;
            }
            if(! room.clearedFromEnemies){
                normalRooms++;
            }
        }
        // For example, 4 uncleared rooms at 12.5 seconds each allow 50 seconds; with no builder
        // rooms the limit is 0.
        maxTime = normalRooms * maxTimePerRoom;

        timeRange = timeRangeForScore * normalRooms;
    }
    public void CleanUp(LevelRules levelRules){
    }

    public bool IsPerfectScore(LevelRules levelRules){
        float time = MissionManager.instance.missionTime;
		bool result = time <= maxTime;
        // Cached for IsPerfectScoreAtExit, which returns false until this has run.
        endedPerfect = result;
        if(! result){
            return false;
        }
        PlayerActionManager[] players = PlayerActionManager.GetPlayers();
        foreach (PlayerActionManager player in players) {
            StatisticsManager statisticsManager = StatisticsManager.instance;
            CharacterStatistics statistics = statisticsManager.MissionStatisticsForPlayer(player.playerID);
            // Players without mission statistics do not block a perfect score.
            if(statistics != null){
                bool maxHealthNotAchieved = statistics.healthLost > maxHealthLost;
                if(maxHealthNotAchieved){
                    result = false;
                    endedPerfect = result;
                    break;
                }
            }
        }
        endedPerfect = result;
        return result;
    }

    public bool IsPerfectScoreAtExit(LevelRules levelRules){
        return endedPerfect;
    }

    public int ScoreByPlayer(LevelRules levelRules, PlayerActionManager player){
        int result = 0;

        result += LevelRulesScoreHelper.ScoreForHealth(player, scoresForHealth, healthLostRange, levelRules);
        result += LevelRulesScoreHelper.ScoreForTime(scoresForTime, timeRange);

        // The health and time scores are summed, and a negative total is clamped to 0.
        result = Mathf.Max(0, result);
        return result;
    }

    public string LocalizedNameForScore(int score){
        if(scoreNaming != null){
            return scoreNaming.LocalizedNameForScore(score);
        }
        return string.Empty;
    }
}

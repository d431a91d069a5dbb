/*
 * Scales a RoomRandomBuilder level with difficulty: before creation it adds rooms in proportion to
 * the difficulty level, and after creation it sets the troop level range of every room's boss
 * spawner from the stored difficulty. OnLevelWillBeCreated therefore has to run before
 * OnLevelWasCreated. Builders of other types are ignored.
 */
using UnityEngine;

public class BlackGateBuilderRulesDelegate : LevelRulesDelegate
{

    [Tooltip("How many rooms should be added with the difficult increments")]
    [SerializeField]
    protected int additionalRooms = 1;

    [Header("Boss creation")]
    [SerializeField]
    protected int initialBossLevel = 5;
    [SerializeField]
    protected float minBossLevelIncrementPerLevel = 0.5f;
    [SerializeField]
    protected int maxMinBossLevel = 7;

    [SerializeField]
    protected float maxBossLevelIncrementPerLevel = 1f;
    [SerializeField]
    protected int maxBossLevel = 8;

    protected int currentDifficultyLevel = 0;

    public override void OnLevelWasCreated(LevelRules rules)
    {
        RoomRandomBuilder builder = rules.levelBuilder as RoomRandomBuilder;
        if (builder == null)
        {
            return;
        }

        foreach (Room room in builder.createdRooms)
        {
            TroopSpawner spawner = room.bossSpawner;
            if (spawner == null)
            {
                continue;
            }
            // Both bounds grow from initialBossLevel and are then capped: at difficulty 2 the
            // range is 6 to 7, and at difficulty 4 it is 7 to 8, because the uncapped values 7 and
            // 9 are cut to maxMinBossLevel and maxBossLevel.
            spawner.SetMinMaxTroopLevel(
                Mathf.Min(maxMinBossLevel, initialBossLevel + Mathf.RoundToInt(minBossLevelIncrementPerLevel * currentDifficultyLevel)),
                Mathf.Min(maxBossLevel, initialBossLevel + Mathf.RoundToInt(maxBossLevelIncrementPerLevel * currentDifficultyLevel)));
        }

    }

    public override void OnLevelWillBeCreated(LevelRules rules, int difficultyLevel)
    {
        currentDifficultyLevel = difficultyLevel;

        RoomRandomBuilder builder = rules.levelBuilder as RoomRandomBuilder;
        if (builder == null)
        {
            return;
        }
        // This adds to the builder's existing room count; for example, difficulty 3 with 1
        // additional room adds 3 rooms.
        builder.numberOfRooms += difficultyLevel * additionalRooms;
    }
}

/*
 * A condition that passes once player 1's damage in the current session reaches totalDamage; it
 * fails when there are no statistics for that player.
 */
using UnityEngine;

public class GameCondition_DamageDone : MonoBehaviour, IGameCondition {
    [Tooltip("Total amount of damage done")]
    [SerializeField]
    protected int totalDamage = 15000;

    public bool Check()
    {
        CharacterStatistics statistics = StatisticsManager.instance.CurrentSessionStatisticsForPlayer(1);
        if(statistics == null)
        {
            return false;
        }
        return statistics.damageDone >= totalDamage;
    }
}

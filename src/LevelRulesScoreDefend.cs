/*
 * Scores a defend level from the protected targets' remaining health, each player's own health
 * lost and the share of sent enemies that player killed. Targets are read from LevelRulesDefend,
 * so with any other rules object the perfect check fails and the target part of the score is
 * skipped.
 */
using UnityEngine;
using GARNOVO;
using RangeAttribute = UnityEngine.RangeAttribute;

[CreateAssetMenu(menuName = "Level Rules/Score Defend")]
public class LevelRulesScoreDefend : ScriptableObject, LevelRulesScoreDelegate {
    [Header("Score names")]
    [SerializeField]
    protected LevelRulesScoreNaming scoreNaming;

    [Header("Individual score factors")]
    [Tooltip("How many points depending on health ratio lost by the targets to protect")]
    [SerializeField]
    protected NumericPair scoresForHealthRatiosOnEntities = new NumericPair(10, 70);
    [Tooltip ("Min health lost = max score")]
    [SerializeField]
    protected NumericPair healthLostRatiosOnEntitiesRange = new NumericPair(0.1f, 0.8f);
    [Tooltip("How many points depending on number of enemies killed")]
    [SerializeField]
    protected NumericPair scoresForEnemiesKilled = new NumericPair(10, 80);
    [Tooltip ("Min kills = max score")]
    [SerializeField]
    protected NumericPair enemiesKilledRatio = new NumericPair(0.1f, 0.9f);
    [Tooltip("How many points depending on the health lost")]
    [SerializeField]
    protected NumericPair scoresForHealth = new NumericPair(50, 10);
    [Tooltip ("Min damage = max score")]
    [SerializeField]
    protected NumericPair healthLostRange = new NumericPair(10, 50);

    [Header("Perfect score conditions")]
    [Tooltip ("Health percentage")]
    [SerializeField]
    protected float minHealthPercentage = 0.8f;
    
    public bool IsPerfectScore(LevelRules levelRules){
        LevelRulesDefend levelRulesDefend = levelRules as LevelRulesDefend;
        if(levelRulesDefend == null || levelRulesDefend.damageableTargets == null){
            return false;
        }
        // Sums initial and current health over non-null targets; targets at 100/100 and 50/100
        // give 150/200 = 0.75, below the default 0.8.
        int initialHealthCollection = 0;
        int healthCollection = 0;
        foreach (Damageable damageable in levelRulesDefend.damageableTargets) {
            if(damageable != null){
                initialHealthCollection += damageable.initialHealth;
                healthCollection += damageable.health;
            }
        }
        // When both sums are 0 this is 0/0, which gives NaN and makes the comparison false.
        float healthRatio = (float)healthCollection / (float)initialHealthCollection;
        return healthRatio >= minHealthPercentage;
    }

    public bool IsPerfectScoreAtExit(LevelRules levelRules){
        // The exit check is the same live check of the targets' health.
        return IsPerfectScore(levelRules);
    }

    public void OnLevelStarted(LevelRules levelRules){

    }

    public void CleanUp(LevelRules levelRules){

    }

    public int ScoreByPlayer(LevelRules levelRules, PlayerActionManager player){
        int result = 0;
        LevelRulesDefend levelRulesDefend = levelRules as LevelRulesDefend;
        if(levelRulesDefend!=null){
            float healthLostRatioOnEntities = 0;
            // Averages the remaining-health ratio of targets with nonzero initial health; targets
            // at 80/100 and 40/100 give 0.6, which is then mapped through the ratio range and the
            // score pair.
            int counter = 0;
            foreach (Damageable damageable in levelRulesDefend.damageableTargets) {
                if(damageable == null || damageable.initialHealth == 0){
                    continue;
                }
                counter++;
                healthLostRatioOnEntities += (float)damageable.health / (float)damageable.initialHealth ;
            }
            // With no countable target the average stays 0.
            if(counter > 0){
                healthLostRatioOnEntities /= counter;
            }
            result += Mathf.RoundToInt(scoresForHealthRatiosOnEntities.Lerp(healthLostRatiosOnEntitiesRange.InverseLerp(healthLostRatioOnEntities)));
        }

        result += LevelRulesScoreHelper.ScoreForHealth(player, scoresForHealth, healthLostRange, levelRules);

        WavesManager wavesManager = WavesManager.instance;
        if(wavesManager != null){
            int enemiesSent = wavesManager.enemiesSent;
            // Skipped when no enemies were sent, which also avoids dividing by zero.
            if(enemiesSent != 0){
                int enemiesKilled = 0;
                StatisticsManager statisticsManager = StatisticsManager.instance;
                CharacterStatistics statistics = statisticsManager.MissionStatisticsForPlayer(player.playerID);
                if(statistics != null){
                    // Kills are summed over every entry in the player's kill statistics; 12 kills
                    // of 40 enemies sent give a ratio of 0.3.
                    var killsPerLayer = statistics.kills.Values;
                    foreach (int killsPerCurrentLayer in killsPerLayer) {
                        enemiesKilled += killsPerCurrentLayer;
                    }
                }
                float enemiesKilledRatio_ = (float)enemiesKilled / (float)enemiesSent;
                result += Mathf.RoundToInt(scoresForEnemiesKilled.Lerp(enemiesKilledRatio.InverseLerp(enemiesKilledRatio_)));
            }
        }

        // Keeps the total from going negative.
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

/*
 * Scores hospital levels from the health of the victims each player escorted plus the player's own
 * health loss, and counts the score as perfect when enough victims were rescued. It keeps no
 * per-level state, so OnLevelStarted and CleanUp do nothing and the exit verdict matches the
 * completion verdict.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Level Rules/Score Hospital")]
public class LevelRulesScoreHospital : ScriptableObject, LevelRulesScoreDelegate
{
    [Header("Score names")]
    [SerializeField] protected LevelRulesScoreNaming scoreNaming;

	[Header("Individual score factors")]
    [Tooltip("Points allocated to sick guys. This is the maximum points, achieved by saving all with maximum health")]
    [SerializeField] protected int pointsForSickGuys = 140;
    [Tooltip("How many points depending on health ratio lost by the targets to protect")]
    [SerializeField] protected GARNOVO.NumericPair scoresForSickGuysHealth = new GARNOVO.NumericPair(10, 100);
    [Tooltip("Min health lost = max score")]
    [SerializeField] protected GARNOVO.NumericPair sickGuysHealthRatio = new GARNOVO.NumericPair(0.1f, 0.8f);

	[Tooltip("How many points depending on the health lost")]
    [SerializeField] protected GARNOVO.NumericPair scoresForHealth = new GARNOVO.NumericPair(60, 10);
    [Tooltip("Min damage = max score")]
    [SerializeField] protected GARNOVO.NumericPair healthLostRange = new GARNOVO.NumericPair(10, 50);

	[Header("Perfect score conditions")]
	[SerializeField] protected float rescuedRatioForPerfect = 0.9f;

	public bool IsPerfectScore(LevelRules levelRules)
	{
		var hrules = levelRules as HospitalLevelRules;
		if (hrules == null)
			return false;
		// Example: 9 rescued of 10 gives 0.9, which meets the default threshold; a level with no
		// victims counts as perfect, and any other rules type does not.
		if (hrules.totalVictims > 0)
			return (float)hrules.rescuedCount / (float)hrules.totalVictims >= rescuedRatioForPerfect;
		return true;
	}

	public bool IsPerfectScoreAtExit(LevelRules levelRules)
	{
		return IsPerfectScore(levelRules);
	}

	public void OnLevelStarted(LevelRules levelRules)
	{
	}

	public void CleanUp(LevelRules levelRules)
	{
	}

	public int ScoreByPlayer(LevelRules levelRules, PlayerActionManager player)
	{
		int score = 0;
		var hrules = levelRules as HospitalLevelRules;
		if (hrules != null)
		{
			// Allocate points based on victims helath and type
			int victims = 0;
			float healthRatios = 0f;
			foreach (var itVictim in hrules.victims)
			{
				// Only victims following this player count; victims without a damageable or with
				// zero initial health are skipped so the ratio never divides by zero.
				if (itVictim == null || itVictim.playerToFollow != player)
					continue;
				var victimDamageable = itVictim.victimDamageable;
				if (victimDamageable == null)
					continue;
				var initialHealth = victimDamageable.initialHealth;
				if (initialHealth == 0)
					continue;
				victims++;
				healthRatios += (float)victimDamageable.health / (float)initialHealth;
			}
			// Average ratio
			if (victims > 0)
				healthRatios /= victims;
			// The average ratio is mapped once and multiplied by this player's victim count, while
			// maxScoreForHealth uses every victim in the level, so a player who escorted only some
			// victims gets a proportional share. Example: 2 victims at 50% and 100% health average
			// 0.75; if that maps to 80 and the level has 4 victims with a top score of 100, the
			// result is 140 × 160 / 400 = 56.
			int totalScoreForHealths = Mathf.RoundToInt(scoresForSickGuysHealth.Lerp(sickGuysHealthRatio.InverseLerp(healthRatios))) * victims;//Average ratio * number of victims
			int maxScoreForHealth = Mathf.RoundToInt(hrules.totalVictims * scoresForSickGuysHealth.max);
			if (maxScoreForHealth > 0)
				score += Mathf.RoundToInt((float)pointsForSickGuys * (float)totalScoreForHealths / (float)maxScoreForHealth);
		}

		// Score for health, less health lost -> more score
        score += LevelRulesScoreHelper.ScoreForHealth(player, scoresForHealth, healthLostRange, levelRules);
		score = Mathf.Max(0, score);
		return score;
	}

    public string LocalizedNameForScore(int score)
    {
        if (scoreNaming != null)
        {
            return scoreNaming.LocalizedNameForScore(score);
        }
        return string.Empty;
    }
}

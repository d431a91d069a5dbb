/*
 * Adds an escape timer to the kill-target score. When the rules report the countdown start, the
 * mission time and the countdown length are stored. Both the time score and the exit perfect check
 * use the fraction of the countdown that has been used, and if no countdown started they fall back
 * to the base behaviour.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Level Rules/Score Kill and escape")]
public class LevelRulesScoreKillTargetAndEscape : LevelRulesScoreKillTarget
{
	protected float countDownTime;
	protected float startCountDownTime;

	[Header("Additional individual scores")]
	[Tooltip("How many points depending on the time achieved")]
    [SerializeField] protected GARNOVO.NumericPair scoresForTime = new GARNOVO.NumericPair(50, 10);
    [Tooltip("Min time taken = max score")]
    [SerializeField] protected GARNOVO.NumericPair timeFactorRangeForScore = new GARNOVO.NumericPair(0.5f, 0.9f);

	[Header("Additional perfect score")]
	[Tooltip("Maximum time allowed to escape since the countdown starts")]
	[SerializeField] protected float maxTimeFactorForPerfect = 0.6f;

	public override bool IsPerfectScoreAtExit(LevelRules levelRules)
	{
		bool baseIsPerfect = base.IsPerfectScoreAtExit(levelRules);
		if (!baseIsPerfect)
			return false;
		if (countDownTime > 0f)
		{
			// More than x% of time passed?
			var timeFactor = (MissionManager.instance.missionTime - startCountDownTime) / countDownTime;
			return timeFactor <= maxTimeFactorForPerfect;
		}
		return true;
	}

	public override void OnLevelStarted(LevelRules levelRules)
	{
		base.OnLevelStarted(levelRules);
		countDownTime = 0f;
		startCountDownTime = 0f;
		var rule = levelRules as LevelRulesKillAndEscape;
		if (rule != null)
		{
			rule.countDownStartedListeners += OncountDownStarted;
		}
	}

	public override void CleanUp(LevelRules levelRules)
	{
		base.CleanUp(levelRules);
		var rules = levelRules as LevelRulesKillAndEscape;
		if (rules != null)
		{
			rules.countDownStartedListeners -= OncountDownStarted;
		}
	}

	public override int ScoreByPlayer(LevelRules levelRules, PlayerActionManager player)
	{
		int result = base.ScoreByPlayer(levelRules, player);

		if (countDownTime > 0f)
		{
			var timeTaken = MissionManager.instance.missionTime;
			// Normalised to the fraction of the countdown used, so timeFactorRangeForScore is
			// expressed in fractions, not seconds.
			timeTaken = (timeTaken - startCountDownTime) / countDownTime;
			result += Mathf.RoundToInt(scoresForTime.Lerp(timeFactorRangeForScore.InverseLerp(timeTaken)));
		}

		result = Mathf.Max(0, result);
		return result;
	}

	private void OncountDownStarted(float timeLeft)
	{
		startCountDownTime = MissionManager.instance.missionTime;
		countDownTime = timeLeft;
	}
}

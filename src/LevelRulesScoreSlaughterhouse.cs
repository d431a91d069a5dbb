/*
 * Scores slaughterhouse levels for each player from the share of target-type carcasses they
 * destroyed, minus a penalty for each wrong-type carcass, plus the player's own health score.
 * OnLevelStarted clears both tallies and subscribes to the rules' carcass-destroyed event.
 * OnCarcassDestroyed sorts each carcass into the right or wrong tally for the player who hit it
 * last, and ScoreByPlayer turns those counts into points. CleanUp removes the subscription.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Level Rules/Score Slaughterhouse")]
public class LevelRulesScoreSlaughterhouse : ScriptableObject, LevelRulesScoreDelegate
{
    [Header("Score names")]
    [SerializeField] protected LevelRulesScoreNaming scoreNaming;

	[Header("Individual score factors")]
	[Tooltip("This is the type that adds to the score")]
	[SerializeField] protected Carcass.Type carcassTypeToDestroy = Carcass.Type.Infested;
	[Tooltip("How many points depending on cattle destroyed")]
    [SerializeField] protected GARNOVO.NumericPair scoresForCattleDestroyed = new GARNOVO.NumericPair(0, 130);
	[Tooltip("Min health lost = max score")]
	[SerializeField] protected GARNOVO.NumericPair cattleDestroyedRatio = new GARNOVO.NumericPair(0f, 0.9f);
	[Tooltip("How many penalty points depending on wrong cattle destroyed")]
    [SerializeField] protected int penaltyForWrongCattleDestroyed = 10;
	[Tooltip("How many points depending on the health lost")]
    [SerializeField] protected GARNOVO.NumericPair scoresForHealth = new GARNOVO.NumericPair(70, 10);
    [Tooltip("Min damage = max score")]
    [SerializeField] protected GARNOVO.NumericPair healthLostRange = new GARNOVO.NumericPair(10, 50);

	/// <summary>
	/// Player ID to the carcasses of carcassTypeToDestroy that the player hit last.
	/// </summary>
	protected Dictionary<int, int> playersToCattleDestroyed = new Dictionary<int, int>(2);
	/// <summary>
	/// Player ID to the carcasses of any other type that the player hit last; each one costs
	/// penaltyForWrongCattleDestroyed.
	/// </summary>
	protected Dictionary<int, int> playersToWrongCattleDestroyed = new Dictionary<int, int>(2);

	[Header("Perfect score conditions")]
	[SerializeField] protected float minCattleDestroyedRatioForPerfect = 0.9f;

	public bool IsPerfectScore(LevelRules levelRules)
	{
		var rules = levelRules as LevelRulesSlaughterhouse;
		if (rules == null)
			return false;
		// The larger of this field and the level's success ratio is written back into the field,
		// so the threshold stays at least as high as any success ratio seen by earlier calls; the
		// current ratio must be strictly above it.
		minCattleDestroyedRatioForPerfect = Mathf.Max(minCattleDestroyedRatioForPerfect, rules.cattleDestroyedRatioForSuccess);
		return rules.currentRatioDestroyed > minCattleDestroyedRatioForPerfect;
	}

	public bool IsPerfectScoreAtExit(LevelRules levelRules)
	{
		return IsPerfectScore(levelRules);
	}

	public void OnLevelStarted(LevelRules levelRules)
	{
		playersToCattleDestroyed.Clear();
		playersToWrongCattleDestroyed.Clear();
		var rules = levelRules as LevelRulesSlaughterhouse;
		if (rules == null)
			return;
		rules.carcasDestroyedListeners += OnCarcassDestroyed;
	}

	public void CleanUp(LevelRules levelRules)
	{
		var rules = levelRules as LevelRulesSlaughterhouse;
		if (rules == null)
			return;
		rules.carcasDestroyedListeners -= OnCarcassDestroyed;
	}

	public int ScoreByPlayer(LevelRules levelRules, PlayerActionManager player)
	{
		int result = 0;

		var rules = levelRules as LevelRulesSlaughterhouse;
		if (rules != null)
		{
			int targetCattle = rules.totalTargetCattleCreated;
			if (targetCattle > 0)
			{
				int cattleDestroyed = 0;
				if (playersToCattleDestroyed.TryGetValue(player.playerID, out cattleDestroyed))
				{
					// Example: 6 of 10 target carcasses gives 0.6, which is mapped through
					// cattleDestroyedRatio and then scoresForCattleDestroyed.
					var ratio = (float)cattleDestroyed / (float)targetCattle;
					result += Mathf.RoundToInt(scoresForCattleDestroyed.Lerp(cattleDestroyedRatio.InverseLerp(ratio)));
				}
			}
		}
		int wrongCattleDestroyed = 0;
		if (playersToWrongCattleDestroyed.TryGetValue(player.playerID, out wrongCattleDestroyed))
		{
			// Example: 2 wrong carcasses with the default penalty of 10 remove 20 points.
			result -= penaltyForWrongCattleDestroyed * wrongCattleDestroyed;
		}
		// Clamping before the health points are added keeps the penalty from eating into them.
		result = Mathf.Max(0, result);
		// Score for health, less health lost -> more score
        result += LevelRulesScoreHelper.ScoreForHealth(player, scoresForHealth, healthLostRange, levelRules);
		result = Mathf.Max(0, result);
		return result;
	}

    public string LocalizedNameForScore(int score)
    {
        if (scoreNaming != null)
        {
            return scoreNaming.LocalizedNameForScore(score);
        }
        return string.Empty;
    }

	private void OnCarcassDestroyed(Carcass carcass)
	{
		if (carcass == null)
			return;
		if (carcass.carcassType == carcassTypeToDestroy)
		{
			RegisterCattleDestroy(carcass, playersToCattleDestroyed);
		}
		else
		{
			RegisterCattleDestroy(carcass, playersToWrongCattleDestroyed);
		}
	}


	private void RegisterCattleDestroy(Carcass carcass, Dictionary<int, int> playersToCattle)
	{
		Damageable dmgable = carcass.carcassDamageable;
		// A kill with no attacker, or with an attacker that is not a player, is credited to no
		// one.
		if (dmgable != null && dmgable.lastAttacker != null)
		{
			// Who killed this guy?
			var killer = PlayerActionManager.GetPlayerForGameObject(dmgable.lastAttacker.gameObject);
			if (killer != null)
			{
				playersToCattle.AddIntValue(killer.playerID, 1);
			}
		}
	}    
}

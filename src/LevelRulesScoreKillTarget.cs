/*
 * Scores kill-target levels from each player's share of the damage dealt to the boss plus the
 * player's own health loss, and treats the level as perfect when no player lost more health than a
 * set limit. OnLevelStarted resets the tallies and listens for the boss being created.
 * OnBossCreated then subscribes to that boss's damage events, and OnBossDamaged feeds the
 * per-player and total damage that ScoreByPlayer divides. CleanUp removes both subscriptions, and
 * the virtual members are extended by LevelRulesScoreKillTargetAndEscape.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Level Rules/Score Kill target")]
public class LevelRulesScoreKillTarget : ScriptableObject, LevelRulesScoreDelegate
{    [Header("Score names")]
    [SerializeField] protected LevelRulesScoreNaming scoreNaming;

	protected Damageable bossDamageable;
	protected int initialBossHealth;
	/// <summary>
	/// Sum of the damage from any attacker and of healing done by players; it is the denominator
	/// for each player's share.
	/// </summary>
	protected int totalDamageSufferedByBoss;

	[Header("Individual score factors")]
	[Tooltip("How many points depending on damage done to the target")]
    [SerializeField] protected GARNOVO.NumericPair scoresForTargetDamage = new GARNOVO.NumericPair(10, 120);
	[Tooltip("Max damage done = max score")]
	[SerializeField] protected GARNOVO.NumericPair targetDamageRatio = new GARNOVO.NumericPair(0.1f, 0.9f);

	[Tooltip("How many points depending on the health lost")]
    [SerializeField] protected GARNOVO.NumericPair scoresForHealth = new GARNOVO.NumericPair(80, 10);
    [Tooltip("Min damage = max score")]
    [SerializeField] protected GARNOVO.NumericPair healthLostRange = new GARNOVO.NumericPair(10, 50);

	[Header("Perfect score conditions")]
	[SerializeField] protected int maxHealthLostByPlayerForPerfect = 20;

	protected Dictionary<int, int> damageDoneByPlayer = new Dictionary<int, int>(2);

	public bool IsPerfectScore(LevelRules levelRules)
	{
		var players = PlayerActionManager.GetPlayers();
		// Players without mission statistics are skipped rather than failing the check, and an
		// empty player list counts as perfect.
		foreach (var itPlayer in players)
		{
			if (itPlayer == null)
				continue;
			var stats = StatisticsManager.instance.MissionStatisticsForPlayer(itPlayer.playerID);
			if (stats == null)
				continue;
			if (stats.healthLost > maxHealthLostByPlayerForPerfect)
				return false;
		}
		return true;
	}

	public virtual bool IsPerfectScoreAtExit(LevelRules levelRules)
	{
		return IsPerfectScore(levelRules);
	}

	public virtual void OnLevelStarted(LevelRules levelRules)
	{
		// Register the target dammageable
		totalDamageSufferedByBoss = 0;
		initialBossHealth = 0;
		damageDoneByPlayer.Clear();
		var rule = levelRules as LevelRulesKillTarget;
		if (rule == null)
			return;
		// Damage tracking waits until the rules report the boss troop.
		rule.bossCreatedListeners += OnBossCreated;
	}

	public virtual void CleanUp(LevelRules levelRules)
	{
		var rules = levelRules as LevelRulesKillTarget;
		if (rules != null)
		{
			rules.bossCreatedListeners -= OnBossCreated;
		}
		if (bossDamageable != null)
		{
			bossDamageable.listenersDamage -= OnBossDamaged;
		}
		bossDamageable = null;
	}

	public virtual int ScoreByPlayer(LevelRules levelRules, PlayerActionManager player)
	{
		int result = 0;

		int damageDone = 0;
		if (damageDoneByPlayer.TryGetValue(player.playerID, out damageDone))
		{
			// A player with no entry gets no target-damage points; if the boss took no net damage
			// but the player has an entry, the ratio stays at 1. Example: 300 dealt of 600 total
			// gives 0.5.
			float damageRatio = 1f;
			if (totalDamageSufferedByBoss > 0)
				damageRatio = (float)damageDone / (float)totalDamageSufferedByBoss;
			result += Mathf.RoundToInt(scoresForTargetDamage.Lerp(targetDamageRatio.InverseLerp(damageRatio)));
		}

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

	private void OnBossCreated(Troop troop)
	{
		if (troop == null || troop.damageable == null)
			return;
		// A new boss replaces the old one, and the old boss's damage event is unsubscribed first,
		// so only one boss feeds the tallies.
		if (bossDamageable != null)
		{
			bossDamageable.listenersDamage -= OnBossDamaged;
		}
		bossDamageable = troop.damageable;
		initialBossHealth = bossDamageable.initialHealth;
		bossDamageable.listenersDamage += OnBossDamaged;
	}

	private void OnBossDamaged(Damageable damaged, int amount, Vector3 impactPoint, Vector3 damageDirection)
	{
		// The boss was killed by something?
		if (damaged.lastAttacker == null)
			return;
		var attacker = PlayerActionManager.GetPlayerForGameObject(damaged.lastAttacker.gameObject);
		// Damage from non-players raises the total and so lowers every player's share, while
		// healing from a non-player is ignored; healing by a player lowers both that player's
		// tally and the total.
		if (amount < 0 && attacker == null) // Damaging in all is good, healing is bad
			return;
		totalDamageSufferedByBoss += amount;
		if (attacker != null)
		{
			damageDoneByPlayer.AddIntValue(attacker.playerID, amount);
		}
	}
}

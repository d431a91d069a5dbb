/*
 * Scores demolition levels for each player from health lost, mission time, politicians killed and
 * vaults destroyed, and judges a perfect score when the player exits. OnLevelStarted resets the
 * counters and builds the time range from the level's detonator and vault counts. It also
 * subscribes to each vault's destruction and to the static troop-creation event, and those
 * callbacks fill totalPoliticians and the per-player vault tally that ScoreByPlayer turns into
 * ratios. CleanUp, OnDestroy and IsPerfectScoreAtExit drop the vault subscriptions.
 * LevelRulesScoreHelper holds the health and time formulas the score assets share.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Level Rules/Score Demolition")]
public class LevelRulesScoreDemolition : ScriptableObject, LevelRulesScoreDelegate
{
	/// <summary>
	/// Counted up by OnTroopCreated for each politician troop created while subscribed; while it is
	/// zero, no politician points are awarded.
	/// </summary>
	protected int totalPoliticians;

    [Header("Score names")]
    [SerializeField] protected LevelRulesScoreNaming scoreNaming;

	[Header("Individual score factors")]
	[Tooltip("How many points depending on politicians killed")]
    [SerializeField] protected GARNOVO.NumericPair scoresForPoliticiansKilled = new GARNOVO.NumericPair(0, 40);
	[Tooltip("Min health lost = max score")]
    [SerializeField] protected GARNOVO.NumericPair politiciansKilledRatio = new GARNOVO.NumericPair(0f, 0.6f);

    [Tooltip("How many points depending on vaults destroyed")]
    [SerializeField] protected GARNOVO.NumericPair scoresForVaultsDestroyed = new GARNOVO.NumericPair(0, 40);
    [Tooltip("Min kills = max score")]
    [SerializeField] protected GARNOVO.NumericPair vaultsKilledRatio = new GARNOVO.NumericPair(0f, 1f);

    [Tooltip("How many points depending on the time achieved")]
    [SerializeField] protected GARNOVO.NumericPair scoresForTime = new GARNOVO.NumericPair(80, 10);
    [Tooltip("Min time taken = max score")]
    [SerializeField] protected GARNOVO.NumericPair timePerBombRangeForScore = new GARNOVO.NumericPair(20f, 30f);
    [Tooltip("Min time taken = max score")]
    [SerializeField] protected GARNOVO.NumericPair timePerVaultRangeForScore = new GARNOVO.NumericPair(20f, 35f);
    [SerializeField] protected float baseTime = 45f;
    /// <summary>
    /// Not serialized; OnLevelStarted rebuilds it for building levels and leaves it unchanged for
    /// any other rules type.
    /// </summary>
    protected GARNOVO.NumericPair timeRange = new GARNOVO.NumericPair(15f, 25f);

    [Tooltip("How many points depending on the health lost")]
    [SerializeField] protected GARNOVO.NumericPair scoresForHealth = new GARNOVO.NumericPair(40, 10);
    [Tooltip("Min damage = max score")]
    [SerializeField] protected GARNOVO.NumericPair healthLostRange = new GARNOVO.NumericPair(15, 60);

	[Header("Perfect score conditions")]
	[Tooltip("Maximum time allowed to escape since the last bomb is enabled")]
	[SerializeField] protected float baseMaxTimeForPerfect = 25f;
	[Tooltip("Additional maximum time allowed per bomb")]
	[SerializeField] protected float maxTimePerDetonator = 5f;

	protected System.Collections.Generic.List<Damageable> vaultsSubscribed = new System.Collections.Generic.List<Damageable>(4);
	/// <summary>
	/// Player ID to the number of vaults whose last attacker resolved to that player, filled by
	/// OnVaultDestroyed.
	/// </summary>
	protected System.Collections.Generic.Dictionary<int, int> playerIDsToVaultsDestroyed = new System.Collections.Generic.Dictionary<int, int>(2);
	/// <summary>
	/// Divisor for the vault ratio; OnLevelStarted keeps it at 1 or more so the division never hits
	/// zero.
	/// </summary>
	protected int totalVaults = 1;

	private void OnDestroy()
	{
		Troop.creationListeners -= OnTroopCreated;
		UnsuscribeFromVaults();
	}

	/// <summary>
	/// Null entries, including destroyed Unity objects that compare equal to null, are skipped;
	/// clearing the list makes a second call do nothing.
	/// </summary>
	protected void UnsuscribeFromVaults()
	{
		foreach (var itVault in vaultsSubscribed)
		{
			if (itVault == null)
				continue;
			itVault.listeners -= OnVaultDestroyed;
		}
		vaultsSubscribed.Clear();
	}

	public void OnLevelStarted(LevelRules levelRules)
	{
		UnsuscribeFromVaults();
		totalVaults = 0;
		var brules = levelRules as BuildingLevelRules;
		if (brules != null)
		{
			// Adjust time range based on vaults and bombs
			timeRange = timePerBombRangeForScore * brules.totalDetonators + timePerVaultRangeForScore * brules.vaults.Length;
			timeRange += baseTime;
			// Vaults
			// Unsuscribe previous vaults
			UnsuscribeFromVaults();
			foreach (var itVault in brules.vaults)
			{
				if (itVault == null)
					continue;
				itVault.listeners += OnVaultDestroyed;
				vaultsSubscribed.Add(itVault);
			}
			totalVaults = vaultsSubscribed.Count;
		}
		// A level with no vaults, or one that is not a building level, would leave totalVaults at
		// zero; forcing 1 keeps the vault ratio finite.
		if (totalVaults == 0)
		{
			totalVaults = 1; // At least one
		}
		// Removing before adding keeps a single subscription if OnLevelStarted runs twice without
		// CleanUp.
		Troop.creationListeners -= OnTroopCreated;
		Troop.creationListeners += OnTroopCreated;
		totalPoliticians = 0;
		playerIDsToVaultsDestroyed.Clear();
	}

	public void CleanUp(LevelRules levelRules)
	{
		Troop.creationListeners -= OnTroopCreated;
		UnsuscribeFromVaults();
	}

	public bool IsPerfectScore(LevelRules levelRules)
	{
		// Stops counting politicians; the perfect verdict itself comes only from
		// IsPerfectScoreAtExit.
		Troop.creationListeners -= OnTroopCreated;
		return false; // This is known when a level is completed
	}

	public bool IsPerfectScoreAtExit(LevelRules levelRules)
	{
		// Exiting ends vault tracking, so vaults destroyed after this point are credited to
		// nobody.
		UnsuscribeFromVaults();
		var brules = levelRules as BuildingLevelRules;
		if (brules == null)
			return false;
		
		// First lets check if all devices were rushed
		var nextDevice = brules.nextDeviceToExplode;
		if (nextDevice != null) // a device is enabled, therefore some time has passed
		{
			// Example: with 3 detonators the limit is 25 + 3 × 5 = 40 seconds; a device with 60
			// detonation seconds and 15 left has run 45 seconds, which is over the limit, so the
			// score is not perfect.
			var maxTimePermited = baseMaxTimeForPerfect + brules.totalDetonators * maxTimePerDetonator;
			if (nextDevice.detonationSeconds - nextDevice.timeLeft > maxTimePermited)
				return false;
		}
		// Need to check if all non collected bonuses are dead
		var gameplayDecorator = brules.gameplayDecorator;
		if (gameplayDecorator == null)
			return false; // No main gameplay!
		if (gameplayDecorator.rewardsParent != null)
		{
			// Any non collected bonus still alive spoils the perfect score
			var allNonCollectedDims = gameplayDecorator.rewardsParent.GetComponentsInChildren<Damageable>();
			foreach (var itDamageable in allNonCollectedDims)
			{
				if (!itDamageable.isDead)
					return false;
			}
		}
		return true;
	}

	public int ScoreByPlayer(LevelRules levelRules, PlayerActionManager player)
	{
		int result = 0;

		result += LevelRulesScoreHelper.ScoreForHealth(player, scoresForHealth, healthLostRange, levelRules);
		// Score for time
		result += LevelRulesScoreHelper.ScoreForTime(scoresForTime, timeRange);

		// Score for politicians kills
		if (totalPoliticians > 0)
		{
			CharacterStatistics stats = StatisticsManager.instance.MissionStatisticsForPlayer(player.playerID);
			if (stats != null)
			{
				int politiciansKilled = 0;
				// A player with no politician entry in the kill statistics gets no politician
				// points. Example: 3 of 4 politicians gives a ratio of 0.75, mapped through
				// politiciansKilledRatio and then scoresForPoliticiansKilled.
				if (stats.kills.TryGetValue(TroopType.R_Politician, out politiciansKilled))
				{
					var ratioKilled = (float)politiciansKilled / (float)totalPoliticians;
					result += Mathf.RoundToInt(scoresForPoliticiansKilled.Lerp(politiciansKilledRatio.InverseLerp(ratioKilled)));
				}
			}
		}
		// Score for vaults destroyed
		int vaultsDestoyed = 0;
		// Example: 2 of 4 subscribed vaults gives 0.5; a player who destroyed none is absent from
		// the dictionary and gets nothing here.
		if (playerIDsToVaultsDestroyed.TryGetValue(player.playerID, out vaultsDestoyed))
		{
			var ratioVaults = (float)vaultsDestoyed / (float)totalVaults;
			result += Mathf.RoundToInt(scoresForVaultsDestroyed.Lerp(vaultsKilledRatio.InverseLerp(ratioVaults)));
		}

		result = Mathf.Max(0, result); // Avoid negative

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

	private void OnVaultDestroyed(Damageable damaged)
	{
		// Credit is given only when the last attacker's game object resolves to a player.
		if (damaged.lastAttacker != null)
		{
			// Who killed this guy?
			var killer = PlayerActionManager.GetPlayerForGameObject(damaged.lastAttacker.gameObject);
			if (killer != null)
			{
				playerIDsToVaultsDestroyed.AddIntValue(killer.playerID, 1);
			}
		}
	}

	private void OnTroopCreated(Troop troop)
	{
		if (troop.type == TroopType.R_Politician)
			totalPoliticians++;
	}
}

/// <summary>
/// Static formulas; each score asset in these files calls ScoreForHealth.
/// </summary>
public class LevelRulesScoreHelper : MonoBehaviour
{
	public static int ScoreForHealth(PlayerActionManager player, GARNOVO.NumericPair scoresForHealth, GARNOVO.NumericPair healthLostRange, LevelRules levelRules)
	{
		// Mission statistics take priority; health lost is derived from the player's starting data
		// only when no statistics exist.
		var stats = StatisticsManager.instance.MissionStatisticsForPlayer(player.playerID);
		if (stats != null)
		{
			return Mathf.RoundToInt(scoresForHealth.Lerp(healthLostRange.InverseLerp(stats.healthLost)));
		}
		else if (player.damageable != null)
		{
			var initialPlayerData = CharacterDataManager.DataForPlayer(player.playerID, levelRules.GetLevelScope());
			// Example: initial health 100 and current health 70 give 30 lost; health above the
			// starting value would give a negative amount, which is clamped to 0.
			float healthLost = initialPlayerData.initialHealth - player.damageable.health;
			if (healthLost < 0f)
				healthLost = 0f;
			return Mathf.RoundToInt(scoresForHealth.Lerp(healthLostRange.InverseLerp(healthLost)));
		}
		return 0;
	}

	public static int ScoreForTime(GARNOVO.NumericPair scoresForTime, GARNOVO.NumericPair timeRange)
	{ 
		// Reads the shared mission time rather than a per-player time, so every player gets the
		// same time score.
		var timeTaken = MissionManager.instance.missionTime;
        return Mathf.RoundToInt(scoresForTime.Lerp(timeRange.InverseLerp(timeTaken)));
    }
}

/*
 * Keeps a character's account-wide stats: money earned and spent, sessions played,
 * per-mission-type results and a table of CharacterScopeStatistics keyed by player scope. The
 * per-scope counters are reached through forwarding properties that all read and write
 * loadedScope, so LoadScope must pick the scope before those properties are used. Mission results
 * are tracked in two steps: MissionStarted counts the try, then AddMissionResult folds the time
 * and score into running averages. Append merges another account's stats into this one, weighting
 * mission averages by tries and copying entries it lacks. Reset clears everything but keeps the
 * scope keys.
 */
using System.Linq;
using UnityEngine;
using GARNOVO;

[System.Serializable]
public class CharacterStatistics
{
	#region FIELDS

	//Links
	[System.NonSerialized]
	protected PlayerActionManager mPlayer;
	/// <summary>
	/// Marked NonSerialized like mPlayer, so it is not saved with the stats and must be linked
	/// again at runtime.
	/// </summary>
	[System.NonSerialized]
	public Damageable damageable;

	/// <summary>
	/// Number of times player has selected this character to start a session.
	/// </summary>
	public int sessionsPlayed = 0;

	//Statistics
	//used to track player's account global stats
	public int money = 0,
		moneySpent = 0;

	//Specific player index to which this character is assigned.
	public int playerID = -1;

	#endregion

	[SerializeField]
	public SDictMissionTypeToStats missionStats = new SDictMissionTypeToStats(4);
	[SerializeField]
	protected SDictPlayerScopeToStats statsPerScope = new SDictPlayerScopeToStats(0);
	#region PROPERTIES

	/// <summary>
	/// Associated player with this set of stats.
	/// </summary>
	/// <value>The player.</value>
	public PlayerActionManager player
	{
		get{return mPlayer;}
		// Assigning a different player also replaces damageable with that player's, which keeps
		// the two links paired.
		set
		{
			//Don't do anything if setting the same value
			if (mPlayer == value) return;

			mPlayer = value;
			damageable = mPlayer.damageable;
		}
	}

	#endregion

	#region FUNCTIONS

	/// <summary>
	/// This is a detached placeholder until LoadScope runs. Forwarding-property writes made before
	/// then go to this instance, which is not in statsPerScope, so they are not merged, reset or
	/// saved with the table.
	/// </summary>
	[System.NonSerialized]
	protected CharacterScopeStatistics loadedScope = new CharacterScopeStatistics();
	public void LoadScope(PlayerActionManager.PlayerScope scope)
	{
		// On a miss, TryGetValue leaves loadedScope null, and the new entry replaces it and is
		// added to the table. The loaded object and the table entry are the same reference, so
		// later forwarding writes land in statsPerScope.
		if (!statsPerScope.TryGetValue(scope, out loadedScope))
		{
			loadedScope = new CharacterScopeStatistics();
			statsPerScope.Add(scope, loadedScope);
		}
	}
	/// <summary>
	/// Fetches a logged scoped stats.
	/// </summary>
	/// <param name="scope">Scope.</param>
	/// <param name="createIfNotFound">If set to <c>true</c> create if not found.</param>
	public CharacterScopeStatistics StatsForScope(PlayerActionManager.PlayerScope scope, bool createIfNotFound = true)
	{
		CharacterScopeStatistics compareStats = null;
		statsPerScope.TryGetValue(scope, out compareStats);

		// With createIfNotFound false, a missing scope returns null and the table is unchanged.
		// Otherwise a fresh empty entry is stored and returned, so calling this with the default
		// mutates the dictionary.
		if (createIfNotFound && compareStats == null)
		{
			compareStats = new CharacterScopeStatistics();
			statsPerScope.Add(scope, compareStats);
		}
		return compareStats;
	}

	/// <summary>
	/// Each forwarding property below targets whichever scope LoadScope chose last, so switching
	/// scopes switches what they read and write.
	/// </summary>
	public int deaths { get { return loadedScope.deaths; } set { loadedScope.deaths = value; } }

	public CharacterScopeStatistics.SDictTroopTypeToInt killers { get { return loadedScope.killers; } set { loadedScope.killers = value; } }

	public int lastKiller { get { return loadedScope.lastKiller; } set { loadedScope.lastKiller = value; } }

	public CharacterScopeStatistics.SDictTroopTypeToInt kills { get { return loadedScope.kills; } set { loadedScope.kills = value; } }

	public CharacterScopeStatistics.SDictTroopTypeToInt damagers { get { return loadedScope.damagers; } set { loadedScope.damagers = value; } }

	public int weaponsPicked { get { return loadedScope.weaponsPicked; } set { loadedScope.weaponsPicked = value; } }

	public int attacksDone { get { return loadedScope.attacksDone; } set { loadedScope.attacksDone = value; } }

	public int healthLost { get { return loadedScope.healthLost; } set { loadedScope.healthLost = value; } }

	public CharacterScopeStatistics.SDictWeaponTypeToInt damagesPerWeaponType { get { return loadedScope.damagesPerWeaponType; } set { loadedScope.damagesPerWeaponType = value; } }

	public float avgDamagePerAttack { get { return loadedScope.avgDamagePerAttack; } }

	public int damageDone { get { return loadedScope.damageDone; } }

	[System.Serializable]
	public class SDictMissionTypeToStats : SerializableDictionary<Mission.MissionType, Mission.MissionStats>
	{
		public SDictMissionTypeToStats(int capacity) : base(capacity) { }
	}

	[System.Serializable]
	public class SDictPlayerScopeToStats : SerializableDictionary<PlayerActionManager.PlayerScope, CharacterScopeStatistics>
	{
		public SDictPlayerScopeToStats(int capacity) : base(capacity) { }
	}

	public CharacterStatistics ()
	{
	}

	public CharacterStatistics (PlayerActionManager player_)
	{
		player = player_;

		if (player != null)
		{
			damageable = player.damageable;

			playerID = player.playerID;
		}
	}

	/// <summary>
	/// Used to track player's global stats per account.
	/// </summary>
	/// <param name="stats">Stats.</param>
	public void Append (CharacterStatistics stats)
	{
		if (stats == null) return;

		money += stats.money;
		moneySpent += stats.moneySpent;

		sessionsPlayed += stats.sessionsPlayed;

		//Mission stats
		using (var currentIter = missionStats.GetEnumerator())
		{
			while (currentIter.MoveNext())
			{
				var key = currentIter.Current.Key;
				Mission.MissionStats compareStats;
				if (stats.missionStats.TryGetValue(key, out compareStats))
				{
					var currentStats = currentIter.Current.Value;
					var timeSpent = currentStats.avgTimeSpent;
					var comparedTimeSpent = compareStats.avgTimeSpent;
					var avgScore = currentStats.avgPlayersScore;
					var comparedAvgScore = compareStats.avgPlayersScore;
					var timesTried = currentStats.timesTried;
					var comparedTimesTried = compareStats.timesTried;

					if (timesTried + comparedTimesTried > 0)
					{
						currentStats.avgTimeSpent = (timeSpent * timesTried + comparedTimeSpent * comparedTimesTried) / (timesTried + comparedTimesTried);
						currentStats.avgPlayersScore = (avgScore * timesTried + comparedAvgScore * comparedTimesTried) / (timesTried + comparedTimesTried);
					} else
					{
						currentStats.avgTimeSpent = timeSpent + comparedTimeSpent;
						currentStats.avgPlayersScore = avgScore + comparedAvgScore;
					}

					currentStats.timesPerfect += compareStats.timesPerfect;
					currentStats.timesTried += compareStats.timesTried;
					currentStats.timesSucceeded += compareStats.timesSucceeded;
				}
			}
		}


		// The second pass adds mission types only the other side has. They are built as
		// field-by-field copies so the two accounts never share a MissionStats object that later
		// merges would edit.
		using (var compareIter = stats.missionStats.GetEnumerator())
		{
			while (compareIter.MoveNext())
			{
				var key = compareIter.Current.Key;
				Mission.MissionStats currentStats;
				if (!missionStats.TryGetValue(key, out currentStats))
				{
					var compareStats = compareIter.Current.Value;
					currentStats = new Mission.MissionStats();
					currentStats.avgTimeSpent = compareStats.avgTimeSpent;
					currentStats.avgPlayersScore = compareStats.avgPlayersScore;
					currentStats.timesPerfect = compareStats.timesPerfect;
					currentStats.timesTried = compareStats.timesTried;
					currentStats.timesSucceeded = compareStats.timesSucceeded;
					missionStats.Add(key, currentStats);
				}
			}
		}
			
		//Stats per scope
		using (var scopeStatsIter = statsPerScope.GetEnumerator())
		{
			while (scopeStatsIter.MoveNext())
			{
				var scope = scopeStatsIter.Current.Key;
				// StatsForScope is called with its default createIfNotFound, so a scope missing
				// from stats gets an empty entry created in stats.
				var compareScopedStats = stats.StatsForScope(scope);

				if (compareScopedStats != null)
				{
					var currentScopeStats = scopeStatsIter.Current.Value;
					currentScopeStats.Append(compareScopedStats);
				}
			}
		}

		//create child scoped stats for created scopes in the compared characters' scoped stats dictionary
		using (var scopeStatsIter = stats.statsPerScope.GetEnumerator())
		{
			while (scopeStatsIter.MoveNext())
			{
				var key = scopeStatsIter.Current.Key;
				// Scopes present on both sides were merged by the previous loop, so only new ones
				// are handled here. Each gets a fresh instance filled by Append rather than the
				// other account's object itself.
				var currentScopeStats = StatsForScope(key, false);

				if (currentScopeStats != null)
				{
					continue;
				}

				currentScopeStats = new CharacterScopeStatistics();
				currentScopeStats.Append(scopeStatsIter.Current.Value);

				statsPerScope.Add(key, currentScopeStats);
			}
		}
	}

	/// <summary>
	/// Resets the account stats, the mission stats and the stats of every scope
	/// </summary>
	public void Reset()
	{
		money = 0;
		moneySpent = 0;

		sessionsPlayed = 0;

		missionStats.Clear();
		// Scope entries are emptied in place rather than removed, so the scope keys and a
		// loadedScope that points into the table stay valid.
		using (var iter = statsPerScope.GetEnumerator())
		{
			while (iter.MoveNext())
			{
				iter.Current.Value.Reset();
			}
		}
	}

	/// <summary>
	/// Returns the type of the last killer
	/// </summary>
	/// <returns>The killer.</returns>
	public TroopType LastKiller()
	{
		// The stored integer is cast straight to TroopType with no range check.
		return (TroopType)lastKiller;
	}

	/// <summary>
	/// Adds data about a given mission
	/// </summary>
	/// <param name="missionType">Mission type.</param>
	/// <param name="completionType">Completion type.</param>
	/// <param name="missionTime">Mission time in seconds.</param>
	/// <param name="playerScore">Player's relative performance 0-100.</param>
	/// <param name="isPerfect">If set to <c>true</c> is perfect.</param>
	public void AddMissionResult(Mission.MissionType missionType, LevelManager.CompletionType completionType, float missionTime,
		int playerScore, bool isPerfect)
	{
		// Results for MissionTypeUtils.None are ignored, as in MissionStarted and
		// StatsForMissionType.
		if (missionType == MissionTypeUtils.None)
			return;

		Mission.MissionStats missionStat;
		if (missionStats.TryGetValue(missionType, out missionStat))
		{
			// The try itself was counted when the mission started (MissionStarted).
			var newTimesTried = missionStat.timesTried;
			// timesTried already includes this run, so the old average covers one fewer result.
			// Example: after MissionStarted, timesTried is 3 and avgTimeSpent is 10 over the 2
			// earlier results, so a 16-second run gives (10 * 2 + 16) / 3 = 12. timesTried itself
			// keeps its value.
			var timesTried = newTimesTried - 1;
			missionStat.avgTimeSpent = (missionStat.avgTimeSpent * timesTried + missionTime) / newTimesTried;
			missionStat.avgPlayersScore = (missionStat.avgPlayersScore * timesTried + playerScore) / newTimesTried;
			missionStat.timesTried = newTimesTried;

			if (isPerfect)
			{
				missionStat.timesPerfect += 1;
			}

			if (completionType == LevelManager.CompletionType.SUCCESS)
			{
				missionStat.timesSucceeded += 1;
			}
		} else
		{
			// No MissionStarted was recorded for this type, so this result counts as the first and
			// only try, and its time and score become the averages.
			missionStat = new Mission.MissionStats();
			missionStat.timesTried = 1;
			missionStat.timesSucceeded = 0;
			missionStat.timesPerfect = 0;
			missionStat.avgTimeSpent = missionTime;
			missionStat.avgPlayersScore = playerScore;

			if (isPerfect)
			{
				missionStat.timesPerfect += 1;
			}

			if (completionType == LevelManager.CompletionType.SUCCESS)
			{
				missionStat.timesSucceeded += 1;
			}

			missionStats.Add(missionType, missionStat);
		}
	}

	/// <summary>
	/// Call when a mission is started.
	/// </summary>
	/// <param name="missionType">Mission type.</param>	
	public void MissionStarted(Mission.MissionType missionType)
	{
		if (missionType == MissionTypeUtils.None)
			return;

		Mission.MissionStats missionStat;
		if (missionStats.TryGetValue(missionType, out missionStat))
		{
			// Only the try count moves here. The averages wait for AddMissionResult, which expects
			// this increment to have already happened.
			missionStat.timesTried++;
		} else
		{
			missionStat = new Mission.MissionStats();
			missionStat.timesTried = 1;
			missionStats.Add(missionType, missionStat);
		}
	}

	public bool IsNotAssignedToPlayer()
	{
		// IDs below 1 count as unassigned, so both the default -1 and 0 qualify.
		return playerID < 1;
	}

	public Mission.MissionStats StatsForMissionType(Mission.MissionType missionType)
	{
		if (missionType == MissionTypeUtils.None)
			return null;

		Mission.MissionStats result;
		if (missionStats.TryGetValue(missionType, out result))
		{
			// Returns the stored object itself, so callers that change it change the entry in
			// missionStats.
			return result;
		}
		return null;
	}
	#endregion
}

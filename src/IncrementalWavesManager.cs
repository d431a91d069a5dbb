/*
 * Runs endless-style waves that grow by a fixed count each time and gradually raise the troop
 * level range. Troops are spawned at intervals from the scene's TroopSpawners, taken in turn. Each
 * live troop is tracked in troopsSent through its Damageable listener. A new wave is sent when the
 * last one timed out or too few troops remain. Waves end once the wave count is reached, sending
 * has stopped and no tracked troop is left.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GARNOVO;

public class IncrementalWavesManager : WavesManager
{
	protected int initialNumberOfDamageables;

	protected float timeLastWave;

	[HideInInspector]
	public TroopSpawner[] troopsSpawners = new TroopSpawner[0];

	public int numberOfWaves = 10;

	public int enemiesPerWave = 4;
	protected int initialEnemiesPerWave = 4;
	public int addedEnemiesPerWave = 3;

	[SerializeField]
	protected int maxTroopLevel = 1;
	protected int initialMaxTroopLevel = 1;
	public float wavesToRaiseMaxTroopLevel = 2;

	[SerializeField]
	protected int minTroopLevel = 1;
	protected int initialMinTroopLevel = 1;
	public float wavesToRaiseMinTroopLevel = 5;

	/// <summary>
	/// The curve input runs from -1 to 1 across a wave's slots, and the output is a 0–1 blend
	/// between the starting and current level. The default is a triangle that peaks at the middle
	/// of the wave.
	/// </summary>
	public AnimationCurve levelsDistributionCurve = new AnimationCurve(new Keyframe(-1, 0, 0, 1), new Keyframe(0, 1, 1, -1), new Keyframe(1, 0, -1, 0));

	public AnimationCurve minLevelsDistributionCurve = new AnimationCurve(new Keyframe(-1, 0, 0, 1), new Keyframe(0, 1, 1, -1), new Keyframe(1, 0, -1, 0));

	public float secondsBetweenEnemies = 0.25f;

	public int minimunNumberOfEnemies = 3;

	public float maximumSecondsBetweenWaves = 45;

	public float pauseSecondsBetweenWaves = 5;

	public WavesEvent waveKilledListeners;

	public WavesEvent waveLowListeners;

	/// <summary>
	/// These are the troops sent and not yet reported through their Damageable listeners. All
	/// counts of live enemies come from this set.
	/// </summary>
	protected HashSet<Damageable> troopsSent = new HashSet<Damageable>();

	public override bool hasEnded
	{
		get
		{
			return hasReachedLastWave && !isSendingTroops && CurrentNumberOfEnemiesIsBelow(1);
		}
	}

	public override int totalWaves
	{
		get
		{
			return numberOfWaves;
		}
	}

	public override bool hasReachedLastWave
	{
		get
		{
			// With numberOfWaves at 0 or below this is never true, so the waves never end.
			return nextWaveIndex >= numberOfWaves && numberOfWaves > 0;
		}
	}

	public bool isSendingTroops { get; protected set; }

	protected override void Start()
	{
		// The inspector values are saved, so InitializeWaves and each new run can reset the
		// growing values.
		initialMaxTroopLevel = maxTroopLevel;
		initialMinTroopLevel = minTroopLevel;

		initialEnemiesPerWave = enemiesPerWave;

		base.Start();
	}

	protected override void OnDestroy()
	{
		Damageable[] troopsDamageable = new Damageable[troopsSent.Count];

		troopsSent.CopyTo(troopsDamageable);
		
		for (int i = 0; i < troopsDamageable.Length; i++)
		{
			// The handler is removed from every tracked troop, so a surviving troop no longer
			// calls this destroyed manager.
			troopsDamageable[i].listeners -= OnTroopKilled;
		}

		base.OnDestroy();
	}

	public override void InitializeWaves()
	{
		troopsSpawners = GameObject.FindObjectsOfType<TroopSpawner>();

		// Existing subscriptions are cleared before the scene's current spawners are subscribed
		// again.
		UnsubscribeFromTroopSpawners();

		for (int i = 0; i < troopsSpawners.Length; i++)
		{
			TroopSpawner spawner = troopsSpawners[i];

			if (spawner == null)
			{
				continue;
			}

			spawner.troopCreatedListeners += OnTroopCreated;

			spawnersSubscribed.Add(spawner);
		}

		nextWaveIndex = 0;

		maxTroopLevel = initialMaxTroopLevel;
		minTroopLevel = initialMinTroopLevel;

		enemiesPerWave = initialEnemiesPerWave;

		isSendingTroops = false;

		isNextWaveReady = true;
	}

	public override void StartWaves()
	{
		nextWaveIndex = 0;

		startTime = InGameTime.time;

		isSendingTroops = false;

		isNextWaveReady = true;

		StopAllCoroutines();

		StartCoroutine(InternalSendWaves());
	}

	protected override IEnumerator InternalSendWaves()
	{
		nextWaveIndex = 0;

		enemiesPerWave = initialEnemiesPerWave;

		// The first wave goes out at once. After that, a wave is sent only when the previous one
		// has finished spawning and either maximumSecondsBetweenWaves has passed or fewer than
		// minimunNumberOfEnemies troops remain.
		SendNextWave();

		while (true)
		{
			if (isNextWaveReady)
			{
				if (timeLastWave + maximumSecondsBetweenWaves < InGameTime.time || CurrentNumberOfEnemiesIsBelow(minimunNumberOfEnemies))
				{
					SendNextWave();
				}
			}

			if (hasReachedLastWave)
			{
				break;
			}

			yield return null;
		}

		// After the last wave, this checks every frame until hasEnded holds, notifies
		// wavesListeners once and stops.
		while (true)
		{
			if (hasEnded)
			{
				if (wavesListeners != null)
				{
					wavesListeners(this);
				}

				yield break;
			}

			yield return null;
		}
	}

	public bool CurrentNumberOfEnemiesIsBelow(int targetNumber)
	{
		return troopsSent.Count < targetNumber;
	}

	public override void SendNextWave()
	{
		if (!isNextWaveReady || isSendingTroops) 
		{
			return;
		}

		// wavesListeners is called at the start of every wave as well as at the end.
		if (wavesListeners != null)
		{
			wavesListeners(this);
		}

		if (troopsSpawners.Length > 0)
		{
			// StartCoroutine runs the coroutine up to its first yield right away. So the coroutine
			// reads enemiesPerWave and nextWaveIndex before the increments below. Starting at 4
			// with 3 added, waves send 4, 7, then 10 enemies.
			StartCoroutine(InternalSendNextWave());
		}

		// With no spawners the wave index still advances, so the waves are counted through with no
		// troops sent.
		nextWaveIndex++;

		enemiesPerWave += addedEnemiesPerWave;

		timeLastWave = InGameTime.time;
	}

	protected IEnumerator InternalSendNextWave()
	{
		isNextWaveReady = false;

		isSendingTroops = true;

		int enemiesToSend = enemiesPerWave;

		if (nextWaveIndex > 0)
		{
			// The level range rises with the wave index. For example, at index 4 with defaults 1,
			// 2 and 5, the max is 1 + round(2) = 3 and the min is 1 + round(0.8) = 2.
			maxTroopLevel = initialMaxTroopLevel + Mathf.RoundToInt((float)nextWaveIndex / wavesToRaiseMaxTroopLevel);
			minTroopLevel = initialMinTroopLevel + Mathf.RoundToInt((float)nextWaveIndex / wavesToRaiseMinTroopLevel);
		}

		yield return Yielders.Seconds(pauseSecondsBetweenWaves);

		int numberOfGenerators = troopsSpawners.Length;

		List<int> maxLevelOfTroops = new List<int>(enemiesToSend);
		List<int> minLevelOfTroops = new List<int>(enemiesToSend);

		float inverseEnemiesToSend = 1.0f / enemiesToSend;

		for (int i = 0; i < enemiesToSend; i++)
		{
			// Slot i sits at position i/n in the wave. For 4 enemies that gives curve inputs -1,
			// -0.5, 0 and 0.5. With the default curve, a start of 1 and a current max of 3, the
			// max levels are 1, 2, 3 and 2.
			maxLevelOfTroops.Add(GetMaxLevelForPosition((float)(i * inverseEnemiesToSend)));

			minLevelOfTroops.Add(GetMinLevelForPosition((float)(i * inverseEnemiesToSend)));
		}

		int generatorIndex = UnityEngine.Random.Range(0, numberOfGenerators);

		for (int i = 0; i < enemiesToSend; i++)
		{
			int maxLevel = 0;
			int minLevel = 0;

			int levelsRemaining = maxLevelOfTroops.Count;

			// A random unused slot gives this enemy's level range. If every slot is used up, both
			// levels stay 0.
			int levelIndex = UnityEngine.Random.Range(0, levelsRemaining);

			if(levelsRemaining > 0)
			{
				maxLevel = maxLevelOfTroops[levelIndex];
				minLevel = minLevelOfTroops[levelIndex];
			}

			// Spawners are tried in turn from generatorIndex, wrapping to 0, until one creates a
			// troop. If none succeeds, the slot stays in the list and a later enemy may draw it
			// again.
			for (int t = 0; t < numberOfGenerators; t++)
			{
				if (generatorIndex >= numberOfGenerators)
				{
					generatorIndex = 0;
				}

				if (SendRandomTroopWithLevel(troopsSpawners[generatorIndex], minLevel, maxLevel))
				{
					maxLevelOfTroops.RemoveAt(levelIndex);
					minLevelOfTroops.RemoveAt(levelIndex);

					break;
				}

				generatorIndex++;
			}
				
			// The start moves on one spawner, so the next enemy prefers a different spawner.
			generatorIndex++;

			yield return Yielders.Seconds(secondsBetweenEnemies);
		}

		isSendingTroops = false;

		isNextWaveReady = true;
	}

	protected bool SendRandomTroopWithMaxLevel(TroopSpawner spawner, int level)
	{
		// Returns whether the spawner made a troop. Unlike SendRandomTroopWithLevel, this does not
		// track the troop.
		return spawner.CreateRandomTroopWithMaxLevel(level, true) != null;
	}

	protected bool SendRandomTroopWithMinLevel(TroopSpawner spawner, int level)
	{
		return spawner.CreateRandomTroopWithMinLevel(level, true) != null;
	}

	protected bool SendRandomTroopWithLevel(TroopSpawner spawner, int minLevel, int maxLevel)
	{
		Troop troopCreated = spawner.CreateRandomTroopWithLevel(minLevel, maxLevel, true);

		// Only troops that have a Damageable are tracked. A troop without one still counts as
		// sent, but it never affects the live count.
		if(troopCreated != null && troopCreated.damageable != null)
		{
			troopCreated.damageable.listeners += OnTroopKilled;

			troopsSent.Add(troopCreated.damageable);
		}
		
		return troopCreated != null;
	}

	void OnTroopKilled(Damageable damaged)
	{
		// The check skips Damageables that are not tracked, so each troop is counted down once.
		if (troopsSent.Contains(damaged))
		{
			damaged.listeners -= OnTroopKilled;

			troopsSent.Remove(damaged);


			// Low-wave and wave-cleared events fire only while no wave is spawning. Removals in
			// the middle of a wave do not report a wave as cleared.
			if(!isSendingTroops)
			{
				if(CurrentNumberOfEnemiesIsBelow(minimunNumberOfEnemies) && waveLowListeners != null)
				{
					waveLowListeners(this);
				}

				if (troopsSent.Count == 0 && waveKilledListeners != null)
				{
					waveKilledListeners(this);
				}
			}
		}
	}

	protected int GetMaxLevelForPosition(float position)
	{
		float multiplier = levelsDistributionCurve.Evaluate((position * 2) - 1);

		// Lerp clamps the blend to 0–1, and the result is clamped again to between 0 and the
		// current maximum level.
		int maxLevel = Mathf.RoundToInt(Mathf.Lerp(initialMaxTroopLevel, maxTroopLevel, multiplier));

		return Mathf.Clamp(maxLevel, 0, maxTroopLevel);
	}

	protected int GetMinLevelForPosition(float position)
	{
		float multiplier = minLevelsDistributionCurve.Evaluate((position * 2) - 1);

		int minLevel = Mathf.RoundToInt(Mathf.Lerp(initialMinTroopLevel, minTroopLevel, multiplier));

		return Mathf.Clamp(minLevel, 0, minTroopLevel);
	}
}

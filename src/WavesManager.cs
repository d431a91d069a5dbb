/*
 * Drives timed enemy waves: each send tells every EnemyGenerator in the scene to start its next
 * wave, then a coroutine counts in-game time to the next entry of wavesStartTimes and sends again.
 * Starting waits for LevelManager's start event if the level hasn't begun, and a game result stops
 * everything. Listeners hear each send and each readiness change, and enemiesSent counts troops
 * made by the generators' spawners. Each Awake overwrites the static instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class WavesManager : MonoBehaviour
{
    public delegate void WavesEvent(WavesManager manager);

    /// <summary>
    /// Cumulative in-game times read by successive sends; the first wave goes out immediately.
    /// </summary>
    public float[] wavesStartTimes = new float[] { };
    /// <summary>
    /// Incremented just after each send starts its coroutine, so between sends it counts the waves
    /// sent.
    /// </summary>
    protected int nextWaveIndex;

    protected float currentTime;
    protected float nextStartTime;

    [HideInInspector]
    public EnemyGenerator[] wavesGenerators = new EnemyGenerator[] { };

    protected static WavesManager mInstance;

    public WavesManager.WavesEvent wavesListeners;
    public WavesManager.WavesEvent readyListeners;

    protected float startTime;

    [SerializeField]
    protected bool startOnLevelStarted = true;

    public int currentWave
    {
        get
        {
            return nextWaveIndex;
        }
    }

    public virtual int totalWaves
    {
        get
        {
            return wavesStartTimes.Length;
        }
    }

    /// <summary>
    /// Returns 0 once nextWaveIndex reaches the array length.
    /// </summary>
    public float timeLeftToNextWave
    {
        get
        {
            if (nextWaveIndex >= wavesStartTimes.Length)
            {
                return 0;
            }

            return nextStartTime - currentTime;
        }
    }

    public virtual bool hasEnded
    {
        get
        {
            return hasReachedLastWave;
        }
    }

    public virtual bool hasReachedLastWave
    {
        get
        {
            return (wavesStartTimes == null || nextWaveIndex >= wavesStartTimes.Length);
        }
    }

    public virtual int enemiesSent
    {
        get;
        protected set;
    }

    /// <summary>
    /// Public backing field; writing it directly skips readyListeners.
    /// </summary>
    public bool mIsNextWaveReady = true;
    public virtual bool isNextWaveReady
    {
        get
        {
            // Also false after the last wave, whatever the field holds.
            return mIsNextWaveReady && !hasReachedLastWave;
        }
        protected set
        {            
            // Listeners fire only on an actual change.
            if (mIsNextWaveReady == value) return;

            mIsNextWaveReady = value;            
            if (readyListeners != null)
                readyListeners(this);
        }
    }

    public static WavesManager instance
    {
        get
        {
            return mInstance;
        }
        protected set
        {
            mInstance = value;
        }
    }    

    void Awake()
    {
        instance = this;
    }

	// Use this for initialization
	protected virtual void Start ()
    {
        if (!startOnLevelStarted)
            return;

        LevelManager levelManager = LevelManager.instance;
        if (levelManager != null)
        {
            if (levelManager.started)
            {
                StartOnLevelStarted();
            }
            else
            {
                // Removing before adding avoids a duplicate subscription.
                levelManager.startListeners -= StartOnLevelStarted;
                levelManager.startListeners += StartOnLevelStarted;

                levelManager.goalResultListeners -= OnGameEnded;
                levelManager.goalResultListeners += OnGameEnded;
            }
        }
        else
        {
            // Without a LevelManager, waves begin immediately.
            StartOnLevelStarted();
        }
	}

    protected virtual void OnDestroy()
    {
        if (LevelManager.instanceAvailable)
        {
            LevelManager levelManager = LevelManager.instance;
            levelManager.startListeners -= StartOnLevelStarted;
            levelManager.goalResultListeners -= OnGameEnded;
        }

        // Stops the coroutine and every generator in the last found set.
        StopWaves();

        if (mInstance == this)
            instance = null;
    }

    public virtual void StartOnLevelStarted()
    {
        InitializeWaves();
        StartWaves();
    }

    public virtual void InitializeWaves()
    {
        // Rescans the scene on each call; the previous spawners are unsubscribed first so troops
        // aren't counted twice.
        wavesGenerators = FindObjectsOfType<EnemyGenerator>();

        UnsubscribeFromTroopSpawners();
        foreach (EnemyGenerator generator in wavesGenerators)
        {
            if (generator == null)
            {
                continue;
            }

            TroopSpawner spawner = generator.troopSpawner;
            if (spawner == null)
            {
                continue;
            }

            spawner.troopCreatedListeners += OnTroopCreated;
            spawnersSubscribed.Add(spawner);
        }
    }

    protected List<TroopSpawner> spawnersSubscribed = new List<TroopSpawner>(0);
    protected virtual void UnsubscribeFromTroopSpawners()
    {
        foreach (TroopSpawner spawner in spawnersSubscribed)
        {
            if (spawner == null)
            {
                continue;
            }
            spawner.troopCreatedListeners -= OnTroopCreated;
        }
        spawnersSubscribed.Clear();
    }

    [ContextMenu("Start Wave")]
    public virtual void StartWaves()
    {
        nextWaveIndex = 0;
        startTime = InGameTime.time;
        SendNextWave();
    }

    /// <summary>
    /// Ignored while a wait is running; wavesListeners fire even on the call that finds the waves
    /// ended. The coroutine's first part runs inside StartCoroutine, before the increment. Trace
    /// with times {10, 25}: generators start waves at 0 and 10; at 25 only the listeners fire.
    /// </summary>
    public virtual void SendNextWave()
    {
        if (!mIsNextWaveReady)
            return;

        StopAllCoroutines();

        if (wavesListeners != null)
        {
            wavesListeners(this);
        }

        if (hasEnded)
        {
            return;
        }
        
        StartCoroutine(InternalSendWaves());
        ++nextWaveIndex;
    }

    protected virtual System.Collections.IEnumerator InternalSendWaves()
    {
        for (int i = 0; i < wavesGenerators.Length; i++)
        {
            wavesGenerators[i].StartNextWave();
        }

        if (nextWaveIndex < wavesStartTimes.Length)
        {
            // The timer starts at the previous wave's start time. For example, with times {10,
            // 25}, wave two waits from 10 until 25, which is 15 seconds.
            currentTime = ((nextWaveIndex == 0) ? 0 : wavesStartTimes[nextWaveIndex - 1]);
            nextStartTime = wavesStartTimes[nextWaveIndex];
            // Reports not-ready; the loop flips it back once the timer reaches nextStartTime.
            isNextWaveReady = false;

            while (!mIsNextWaveReady)
            {            
                currentTime += InGameTime.deltaTime;
                if (currentTime >= nextStartTime)
                {
                    isNextWaveReady = true;
                }
                // Yields each frame, so the wait follows InGameTime.
                yield return null;
            }

            // mIsNextWaveReady is true here, so the next send proceeds.
            SendNextWave();
        }
    }

    public void OnGenerationEnded(EnemyGenerator generator)
    {

    }

    /// <summary>
    /// Stops the waves for any completion type.
    /// </summary>
    protected void OnGameEnded(LevelManager levelManager, LevelManager.CompletionType completionType = LevelManager.CompletionType.SUCCESS)
    {            
        StopWaves();
    }

    public virtual void StopWaves()
    {
        StopAllCoroutines();

        for (int i = 0; i < wavesGenerators.Length; i++)
        {
            wavesGenerators[i].StopWaves();
        }
    }

    /// <summary>
    /// Counts each troop created by a subscribed spawner.
    /// </summary>
    protected virtual void OnTroopCreated(Troop troop)
    {
        enemiesSent++;
    }
}

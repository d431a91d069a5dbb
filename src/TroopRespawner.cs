/*
 * Keeps a set number of troops in play. Initialize queues numberOfTroops levels sampled from the
 * distribution curve, Update spawns one queued level every secondsBetweenEnemies through the
 * assigned TroopSpawner, and each spawned troop's defeat re-queues its level. The component
 * disables itself when the queue is empty and is re-enabled whenever a level is queued.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

//Assigned to TroopSpawner's gameObject. Checks for per-level spawn
//commands and creates the troops.

public class TroopRespawner : MonoBehaviour, ITroopSpawnerSubscriber
{
	public bool isFinished;


	protected HashSet<Troop>		troops						= new HashSet<Troop>();
	protected Queue<int>			levelOfTroopsPending		= new Queue<int>();

	[FormerlySerializedAs("troopGenerator")]
	public TroopSpawner		troopSpawner;

	public int				numberOfTroops				= 4;
	public int				maxTroopLevel				= 5;
	/// <summary>
	/// The default curve rises linearly from 0 at -1 to 1 at 0, then falls back to 0 at 1, so
	/// middle positions get the highest levels.
	/// </summary>
	public AnimationCurve	levelsDistributionCurve		= new AnimationCurve(new Keyframe(-1.0f, 0.0f, 0.0f, 1.0f), new Keyframe(0.0f, 1.0f, 1.0f, -1.0f), new Keyframe(1.0f, 0.0f, -1.0f, 0.0f));
	public float			secondsBetweenEnemies	= 0.2f;

	protected float nextTimeToSpawn;

	//--------------------------------------------------------------
	#region Properties
	//--------------------------------------------------------------

	public int troopsAlive { get { return troops.Count; } }

	//--------------------------------------------------------------
	#endregion
	//--------------------------------------------------------------

	//--------------------------------------------------------------
	#region	Unity methods
	//--------------------------------------------------------------

	void Start()
	{
		Initialize();
	}

    void OnDestroy()
    {
		// Unsubscribes from a snapshot array of the tracked troops rather than from the live set.
		Troop[] troops = new Troop[this.troops.Count];
		this.troops.CopyTo(troops);
        foreach(var troop in troops)
        {
            if (troop != null) { troop.troopDefeatedListeners -= OnTroopDead; }
        }
    }

    #endregion
    //--------------------------------------------------------------

    //--------------------------------------------------------------
    #region Methods
    //--------------------------------------------------------------

    public void Initialize()
	{
		// Positions are i/numberOfTroops, spread over [0,1) without reaching 1.
		float totalPosition = 1.0f/numberOfTroops;
		for (int i = 0; i < numberOfTroops; i++)
		{
			AddPendingTroopLevel(GetLevelForPosition(i * totalPosition));
		}

        // The first spawn waits a random delay between 0 and secondsBetweenEnemies.
        nextTimeToSpawn = InGameTime.time + UnityEngine.Random.Range(0, secondsBetweenEnemies);
	}
	
	void Update()
	{
		if(levelOfTroopsPending.Count==0)
		{
			this.enabled = false;
			return;
		}

		if(nextTimeToSpawn<InGameTime.time)
		{
			nextTimeToSpawn = InGameTime.time+secondsBetweenEnemies;

			// The dequeued level is used up even when SpawnEnemy returns null, and it is not
			// queued again.
			SpawnEnemy(levelOfTroopsPending.Dequeue());
		}
	}

	public Troop SpawnEnemy(int level)
	{
		if(troopSpawner==null)
		{
			return null;
		}
		else if(isFinished)
		{
			return null;
		}

		var spawnTroop = troopSpawner.CreateRandomTroopWithMaxLevel(level, true);
		if(spawnTroop!=null)
		{
			spawnTroop.troopDefeatedListeners += OnTroopDead;
			troops.Add(spawnTroop);
		}

		return spawnTroop;
	}
	
	protected int GetLevelForPosition(float position)
	{
		// Maps the position from [0,1] onto the curve's [-1,1] range. Example with 4 troops and a
		// maxTroopLevel of 5: positions 0, 0.25, 0.5 and 0.75 read the default curve at -1, -0.5,
		// 0 and 0.5, giving 0, 0.5, 1 and 0.5, which become levels 1, 3, 5 and 3.
		float interpolatedValue	= levelsDistributionCurve.Evaluate(position*2.0f-1.0f);
		return Mathf.Clamp(Mathf.RoundToInt(Mathf.Lerp(1,maxTroopLevel,interpolatedValue)), 0, maxTroopLevel);
	}
	
	protected void OnTroopDead(Troop troop)
	{
		// Unity's overloaded null check drops calls that arrive after this component is destroyed.
		if(this==null) { return; }
		
		troops.Remove(troop);
		AddPendingTroopLevel(troop.level);
	}

	protected void AddPendingTroopLevel(int level)
	{
		levelOfTroopsPending.Enqueue(level);
		this.enabled = true;
	}

    public void AssignTroopSpawner(TroopSpawner troopSpawner_)
    {
        troopSpawner = troopSpawner_;
    }

    #endregion
    //--------------------------------------------------------------
}

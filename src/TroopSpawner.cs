/*
 * Builds troops from TroopManager pools. CreateTroop places each troop at the start point, sets
 * its army, can activate and initialize it, notifies listeners and can send it toward the enabling
 * point. The troop types allowed here are kept as summaries sorted by ascending level and rebuilt
 * whenever the level bounds change; the CreateRandom methods pick an index range in that order.
 * Spawning is gated by shouldSpawn, which follows the LevelManager's start and end, and Initialize
 * runs when the level starts.
 */
using UnityEngine;
using UnityEngine.Events;
using FMODUnity;

using BitStrap;

//Assigned to the empty object from which the enemy will periodically spawn.

public class TroopSpawner : MonoBehaviour
{
	public delegate void TroopEvent(Troop troop);

	/// <summary>
	/// Initialize falls back to the BadBoys army when this is left unset.
	/// </summary>
	[HideInInspector, SerializeField]
	public Army						army;
	[Tooltip("Troops with these attributes are included even if the level does not allow so")]
	[SerializeField, BitMask(typeof(TroopAttributes))]
	protected TroopAttributes		attributesForced;
	[SerializeField]
	protected int					minTroopLevel = 0;
	[Tooltip("Should the troops head to the specified starting position before getting activated?")]
	public bool						shouldHeadToStartingPosition;
	/// <summary>
	/// World-space points worked out in Initialize from the local offsets troopsStartingPosition
	/// and troopsEnablingPosition.
	/// </summary>
	protected Vector3				startPosition;
	[SerializeField]
	public Vector3					troopsEnablingPosition;
	protected Vector3				targetPosition;
	[Tooltip("Animator updated when the ")]
	[SerializeField]
	protected Animator				animator;
	public TroopEvent				troopCreatedListeners;
	public UnityEvent				troopCreatedEvent;

	[Tooltip("Specify additional TroopTypes that can be spawned at this generator")]
	[SerializeField]
	protected TroopType[]			additionalTypes = new TroopType[0];
	[Tooltip("Specify forbidden TroopTypes that cannot be spawned at this generator")]
	[SerializeField]
	protected TroopType[]			forbiddenTypes = new TroopType[0];
	[Tooltip("Specify the collection of attributes allowed at this level")]
	[SerializeField, BitMask(typeof(TroopAttributes))]
	protected TroopAttributes		attributesAllowed =	TroopAttributes.Ground	|
														TroopAttributes.Crawler	|
														TroopAttributes.Flying	|
														TroopAttributes.Shooting| 
														TroopAttributes.Teleport;
	[Tooltip("Should troops from Randoms faction be created at this generator?")]
	[SerializeField]
	protected bool					useRandoms = true;
	[Tooltip("Usually ranges 1-5 for normal troops, 6-8 for bosses")]
	[SerializeField]
	protected int					maxTroopLevel = 10;
	/// <summary>
	/// Both level setters rebuild the available list only when the value actually changes.
	/// </summary>
	public int minimumTroopLevel
	{
		get { return this.minTroopLevel; }
		set
		{
			if (this.minTroopLevel == value) { return; }
			this.minTroopLevel = value;
			UpdateTroopsAvailable();
		}
	}
	public int maximunTroopLevel
	{
		get { return this.maxTroopLevel; }
		set
		{
			if (this.maxTroopLevel == value) { return; }
			this.maxTroopLevel = value;
			UpdateTroopsAvailable();
		}
	}
	/// <summary>
	/// Sorted by ascending level; every random picker below depends on that order.
	/// </summary>
	protected TroopSummary[]		troopsAvailable = new TroopSummary[0];

	[SerializeField]
	public Vector3 troopsStartingPosition = Vector3.zero;

	[SerializeField]
	protected bool keepSpawningOnLevelEnded = true;
	protected bool shouldSpawn = true;

	//--------------------------------------------------------------
	#region Methods
	//--------------------------------------------------------------
	
	public void Initialize()
	{
		if(army==null)
		{
			army = Army.GetArmy(TeamID.BadBoys);
		}

		// These are computed once here, so moving the spawner later does not move them until
		// Initialize runs again.
		targetPosition = transform.TransformPoint(troopsEnablingPosition);
		startPosition = transform.TransformPoint(troopsStartingPosition);

		shouldSpawn = true;

		UpdateTroopsAvailable();
	}

	//--------------------------------------------------------------
	#endregion
	//--------------------------------------------------------------

	//--------------------------------------------------------------
	#region	Unity methods
	//--------------------------------------------------------------
	
	protected virtual void Start()
	{
		var levelManager = LevelManager.instance;
		if(levelManager != null)
		{
			levelManager.goalResultListeners += OnLevelEnded;

			// If the level has already started, the start handler runs at once instead of waiting
			// for an event.
			var started = levelManager.started;
			if(!started)
			{
				levelManager.startListeners += OnLevelStarted;
			}
			else
			{
				OnLevelStarted();
			}
		}
	}

	protected void OnEnable()
	{
		if(LevelManager.instanceAvailable)
		{
			// Spawning is allowed only while the level is in STARTED; without a LevelManager, the
			// flag keeps its current value.
			shouldSpawn = LevelManager.instance.state == LevelManager.State.STARTED;
		}
	}

	protected virtual void OnDestroy()
	{
		if(LevelManager.instanceAvailable)
		{
			var levelManager = LevelManager.instance;
			levelManager.startListeners -= OnLevelStarted;
			levelManager.goalResultListeners -= OnLevelEnded;
		}
	}

	protected virtual void OnLevelStarted()
	{
		Initialize();
	}

	protected virtual void OnLevelEnded(LevelManager levelManager, LevelManager.CompletionType completionType)
	{
		shouldSpawn = keepSpawningOnLevelEnded;
	}

	//--------------------------------------------------------------
	#endregion
	//--------------------------------------------------------------

	#region Methods
	//--------------------------------------------------------------

	public void UpdateTroopsAvailable()
	{
		// Without a TroopManager nothing changes, and the previous list stays.
		if(TroopManager.instanceAvailable)	{ AssignTroopTypesAvailable(TroopManager.instance.CurrentTroopTypes(additionalTypes, forbiddenTypes, useRandoms, attributesAllowed, attributesForced, minTroopLevel, maxTroopLevel)); }
	}

	public void SetMinMaxTroopLevel(int min, int max)
	{
		this.minTroopLevel = min;
		this.maxTroopLevel = max;
		UpdateTroopsAvailable();
	}

	public Troop CreateTroop(TroopType type, bool initialized =true)
	{
        // Returns null while spawning is off or when the pool cannot build the type.
        if(!shouldSpawn) { return null; }

        Troop troop;
		var result = TroopManager.instance.ConstructTroop(type, out troop);
		if(result != TroopManager.TroopConstructionResult.OK) { return null; }
		
		// Position and rotation are set before activation, and the army before Initialize. With
		// initialized set to false, the troop is still placed, given its army, announced and sent
		// on, but it is not activated or initialized.
		troop.transform.position		= startPosition;
		troop.transform.rotation		= transform.rotation;
		
		if(initialized)
		{
			troop.gameObject.SetActive(true);
		}
		
		troop.army	= this.army;

		if(initialized)
		{
			troop.Initialize();
		}

		if(troopCreatedListeners != null)
		{
			troopCreatedListeners (troop);
		}

		troopCreatedEvent.Invoke();

		if(shouldHeadToStartingPosition)
		{
			troop.MoveToStartingPosition(targetPosition);
		}

		if(animator != null)
        {
            animator.SetTrigger(HashedParameters.TR_GENERIC);
        }

		return troop;
	}

	public void CreateTroopNoReturn(TroopType type, bool initialized = true)
    {
        CreateTroop(type, initialized);
    }

    public void CreateAnyTroopNoReturn()
    {
        CreateAnyTroop();
    }

	public Troop CreateRandomTroopWithMaxLevel(int maxLevel, bool initialized = true)
	{
		int troopsAvailableCount = troopsAvailable.Length;
		if(troopsAvailableCount==0)
		{
			return null;
		}
		
		// Skips entries at or below maxLevel and stops at the first higher entry within the
		// spawner's bounds; the pick runs from index 0 up to that stop. Example: with levels
		// [1,2,3,5], a maxLevel of 2 and bounds of 0 to 10, the scan stops at index 2, so a level
		// 1 or 2 troop is chosen. With no such stop, every entry can be chosen.
		int maxIndex = 0;
		for(; maxIndex<troopsAvailableCount; ++maxIndex)
		{
			int troopsAvailableLevel = troopsAvailable[maxIndex].level;
			if(troopsAvailableLevel<=maxLevel) { continue; }
			else if(troopsAvailableLevel>=minTroopLevel && troopsAvailableLevel<=maxTroopLevel) { break; }
		}
		// This is zero when the very first entry already exceeds maxLevel and lies within bounds.
		if(maxIndex==0) { return null; }
		
		var levelTroops = troopsAvailable[UnityEngine.Random.Range(0, maxIndex)];
		return CreateTroop(levelTroops.type, initialized);
	}

	public Troop CreateRandomTroopWithMinLevel(int minLevel, bool initialized = true)
	{
		int troopsAvailableCount = troopsAvailable.Length;
		if(troopsAvailableCount==0)
		{
			return null;
		}
		
		// Finds the first entry strictly above minLevel that lies within bounds, then picks from
		// there to the end. Example: levels [1,2,3,5] with a minLevel of 2 start at index 2,
		// choosing level 3 or 5.
		int minIndex = 0;
		for(; minIndex<troopsAvailableCount; ++minIndex)
		{
			int troopsAvailableLevel = troopsAvailable[minIndex].level;
			if(troopsAvailableLevel<=minLevel) { continue; }
			else if(troopsAvailableLevel>=minTroopLevel && troopsAvailableLevel<=maxTroopLevel) { break; }
		}

		if(minIndex>=troopsAvailableCount) { return null; }
		
		var levelTroops = troopsAvailable[UnityEngine.Random.Range(minIndex, troopsAvailableCount)];
		return CreateTroop(levelTroops.type, initialized);
	}

	public Troop CreateRandomTroopWithLevel(int minLevel, int maxLevel, bool initialized = true)
	{
		int troopsAvailableCount = troopsAvailable.Length;
		if(troopsAvailableCount==0)
		{
			return null;
		}
		
		int maxIndex = -1;
		int minIndex = -1;
		int i;
		// Scans from both ends at once. From the front it finds the first entry at or above both
		// minLevel and minTroopLevel; from the back it finds the last entry at or below both
		// maxLevel and maxTroopLevel, stored as an exclusive end. Example: levels [1,2,3,5] with a
		// minLevel of 2 and a maxLevel of 3 give minIndex 1 and maxIndex 3, choosing level 2 or 3.
		for(i=0; i<troopsAvailableCount; ++i)
		{
			int troopsAvailableLevel = troopsAvailable[i].level;
			if(minIndex<0 && troopsAvailableLevel>=minLevel && troopsAvailableLevel>=minTroopLevel)
			{
				minIndex = i;
			}
			
			troopsAvailableLevel = troopsAvailable[troopsAvailableCount - 1 - i].level;
			if(maxIndex<0 && troopsAvailableLevel<=maxLevel && troopsAvailableLevel<=maxTroopLevel)
			{
				maxIndex = troopsAvailableCount - i;
			}

			if(minIndex>=0 && maxIndex>=0) { break; }
		}

		// Null results when no entry meets the lower bound or when the range between the two ends
		// is empty.
		if(minIndex<0 || maxIndex<=minIndex) { return null; }
		
		var levelTroops = troopsAvailable[UnityEngine.Random.Range(minIndex, maxIndex)];
		return CreateTroop(levelTroops.type, initialized);
	}

	public Troop CreateRandomTroopWithLevel(int level, bool initialized = true)
	{
		int troopsAvailableCount = troopsAvailable.Length;
		if(troopsAvailableCount==0)
		{
			return null;
		}

		// Counts entries below level to find where the equal run starts and stops at the first
		// higher entry, so [inclusiveFirstIndex, i) holds exactly the matching level. Example:
		// levels [1,2,2,3] with level 2 give the range [1,3). The spawner's own bounds are not
		// applied here.
		int i = 0;
		int inclusiveFirstIndex = 0;
		for(; i<troopsAvailableCount; ++i)
		{
			int troopsAvailableLevel = troopsAvailable[i].level;
			if(troopsAvailableLevel<level)
			{
				++inclusiveFirstIndex;
			}
			else if(troopsAvailableLevel>level)
			{
				break;
			}
		}

		// Equal indices mean no entry has this level.
		if(i==inclusiveFirstIndex) { return null; }

		var levelTroops = troopsAvailable[UnityEngine.Random.Range(inclusiveFirstIndex, i)];
		return CreateTroop(levelTroops.type, initialized);
	}

	/// <summary>
	/// Creates a troop of the allowed levels.
	/// </summary>
	/// <returns><c>null</c>, if no troop can be created (no free pool)</returns>
	public Troop CreateAnyTroop(bool initialized = true)
	{
		int troopsAvailableCount = troopsAvailable.Length;
		if(troopsAvailableCount==0)
		{
			return null;
		}
		else if(this.minTroopLevel>0)
		{
			// With a minimum level set, this pick goes through the level filter.
			return CreateRandomTroopWithMinLevel(0, initialized);
		}

		// Only reached when minTroopLevel is 0 or below; every entry is equally likely.
		var levelTroops = troopsAvailable[UnityEngine.Random.Range(0, troopsAvailableCount)];
		return CreateTroop(levelTroops.type, initialized);
	}

    /// <summary>
    /// If the code is negative, any troop is created; otherwise the troop depends on the code
    /// </summary>
    /// <returns><c>null</c>, if no troop can be created (no free pool)</returns>
    public Troop CreateTroopWithCode(int code, bool initialized = true)
    {
        if (code < 0)
        {
            return CreateAnyTroop(initialized);
		}

		int troopsAvailableCount = troopsAvailable.Length;
		if(troopsAvailableCount==0)
		{
			return null;
		}

        // Non-negative codes wrap around the sorted list. Example: code 7 with 3 entries picks
        // index 1, the same entry every time.
        var levelTroops = troopsAvailable[code % troopsAvailableCount];
        return CreateTroop(levelTroops.type, initialized);

    }

    public void AssignTroopTypesAvailable(TroopType[] troopTypes)
    {
        // A null array or a missing TroopManager leaves the current list unchanged.
        if (troopTypes == null) { return; }

        var pools = TroopManager.instance;

        if (pools == null) { return; }

        var troopsAvailable = new System.Collections.Generic.List<TroopSummary>(troopTypes.Length);

        for (int i = 0; i < troopTypes.Length; i++)
        {
            troopsAvailable.Add(pools.GetTroopDataSummary(troopTypes[i]));
        }

		// The comparer returns only the sign of the level difference. List.Sort is not stable, so
		// entries of equal level may come out in any order.
		troopsAvailable.Sort
		(
			(TroopSummary a, TroopSummary b) => { return Mathf.Clamp(a.level-b.level, -1, 1); }
		);

        this.troopsAvailable = troopsAvailable.ToArray();
    }
	
	//--------------------------------------------------------------
	#endregion
	//--------------------------------------------------------------
}

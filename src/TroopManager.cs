/*
 * Keeps one persistent TroopManager that owns the troop prefabs, pools their instances and decides
 * which troop types may currently spawn. Initialize indexes the serialized prefabs by type,
 * faction and level, and pre-builds pooled copies. LoadTroopsForFaction, the Add, Remove and
 * Filter methods and FilterTroopsLevel then edit currentTroopsByLevel, the level-to-types table
 * that GetTroopsTypeByLevel and CurrentTroopTypes read. ConstructTroop pops a pooled instance or
 * instantiates the prefab. DestroyTroop counts the defeat and sends the troop to DisposeTroop at
 * once, later through Update, or at the next scene unload. Boss troops raise bossCreatedListeners
 * and bossKilledListeners along the way.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class TroopManager : MonoBehaviour
{
	protected int mTroopsCreated;

	protected int mTroopsDefeated;

	/// <summary>
	/// Invoked by NotifyBossCreated for every constructed troop carrying the Boss attribute,
	/// whether it came from the pool or was freshly instantiated, so listeners combine with += on
	/// this public delegate field.
	/// </summary>
	public TroopManager.BossEvent bossCreatedListeners;

	public TroopManager.BossEvent bossKilledListeners;

	/// <summary>
	/// Backing field for currentFaction, whose setter also refreshes currentFactionInt so the two
	/// stay in step.
	/// </summary>
	protected TroopFaction mCurrentFaction;

	/// <summary>
	/// Cached integer form of the faction, used to index troopsByLevel and maxTroopLevelByFaction.
	/// </summary>
	protected int currentFactionInt;

	[HideInInspector]
	public bool useTopDownTroops;

	protected static TroopManager mInstance;

	[SerializeField]
	protected Troop[] troopsPrefabs = new Troop[0];

	protected Dictionary<TroopType, Troop> troopTypesToPrefab = new Dictionary<TroopType, Troop>(TroopTypeComparer.Default);

	protected Dictionary<TroopType, TroopSummary> typesToSummaries = new Dictionary<TroopType, TroopSummary>(TroopTypeComparer.Default);

	/// <summary>
	/// One level-to-types table per faction, indexed by the faction's integer value; a slot stays
	/// null when no prefab of that faction exists.
	/// </summary>
	protected Dictionary<int, List<TroopType>>[] troopsByLevel = new Dictionary<int, List<TroopType>>[(int)TroopFaction.Last];

	public float timeToWaitBeforeDestroying = 0.02f;

	/// <summary>
	/// Per-type stacks of inactive, uninitialized instances that ConstructTroop pops before
	/// instantiating anything new.
	/// </summary>
	protected Dictionary<TroopType, Stack<Troop>> troopsPool = new Dictionary<TroopType, Stack<Troop>>(TroopTypeComparer.Default);

	[HideInInspector]
	public int[] maxTroopLevelByFaction = new int[(int)TroopFaction.Last];

	/// <summary>
	/// Level-to-types table of the types that may currently spawn; it is rebuilt by
	/// LoadTroopsForFaction and edited in place by the Add, Remove and Filter methods.
	/// </summary>
	protected Dictionary<int, List<TroopType>> currentTroopsByLevel = new Dictionary<int, List<TroopType>>(50);

	/// <summary>
	/// Troops destroyed with a negative delay wait here until OnSceneUnloaded disposes them.
	/// </summary>
	protected List<Troop> troopsToCleanUp = new List<Troop>(1);

	protected TroopAttributes currentAttributesAllowed = TroopAttributes.Ground | TroopAttributes.Crawler | TroopAttributes.Flying | TroopAttributes.Shooting | TroopAttributes.Boss | TroopAttributes.Teleport | TroopAttributes.Companion | TroopAttributes.Trap | TroopAttributes.TopDown;

	/// <summary>
	/// Pending delayed disposals in insertion order, drained from the front by Update.
	/// </summary>
	protected List<TroopManager.TroopToDeathTime> troopsToDeathTime = new List<TroopManager.TroopToDeathTime>(20);

	public int troopsCreated
	{
		get
		{
			return this.mTroopsCreated;
		}
		protected set
		{
			this.mTroopsCreated = value;
		}
	}

	public int troopsDefeated
	{
		get
		{
			return this.mTroopsDefeated;
		}
		protected set
		{
			this.mTroopsDefeated = value;
		}
	}

	/// <summary>
	/// Derived as created minus defeated; both counters are reset by Initialize and
	/// LoadTroopsForFaction.
	/// </summary>
	public int troopsAlive
	{
		get
		{
			return this.troopsCreated - this.troopsDefeated;
		}
	}

	/// <summary>
	/// Level cap on spawnable troops, where 0 means no cap; GetTroopsTypeByLevel,
	/// FilterTroopsAttributes and CurrentTroopTypes all treat a value of 0 or less as unlimited.
	/// </summary>
	public int currentTroopMaxLevel
	{
		get;
		protected set;
	}

	public TroopFaction currentFaction
	{
		get
		{
			return this.mCurrentFaction;
		}
		set
		{
			this.mCurrentFaction = value;
			this.currentFactionInt = (int)this.mCurrentFaction;
		}
	}

	public static TroopManager instance
	{
		// Lazy lookup order: the cached instance, then any TroopManager in the loaded scenes, then
		// a copy of the "TroopManager" resource. Whichever is found is initialized before it is
		// returned, and null is returned when all three fail.
		get
		{
			if (TroopManager.mInstance == null)
			{
				TroopManager.mInstance = UnityEngine.Object.FindObjectOfType<TroopManager>();
				if (TroopManager.mInstance == null)
				{
					GameObject gameObject = UnityEngine.Object.Instantiate(Resources.Load("TroopManager")) as GameObject;
					if (gameObject != null)
					{
						TroopManager.mInstance = gameObject.GetComponent<TroopManager>();
					}
				}
				if (TroopManager.mInstance != null)
				{
					TroopManager.mInstance.Initialize();
				}
			}
			return TroopManager.mInstance;
		}
		protected set
		{
			TroopManager.mInstance = value;
		}
	}

	/// <summary>
	/// Reads only the cached field, so unlike instance it never searches for or creates a manager.
	/// </summary>
	public static bool instanceAvailable
	{
		get
		{
			return TroopManager.mInstance != null;
		}
	}

	private void Awake()
	{
		// The first manager to wake becomes the singleton. Destroy(this) removes only the
		// duplicate component, and the early return keeps that duplicate from subscribing to scene
		// events.
		if (TroopManager.mInstance == null)
		{
			TroopManager.instance = this;
			this.Initialize();
		}
		else if (TroopManager.mInstance != this)
		{
			UnityEngine.Object.Destroy(this);
			return;
		}
		SceneManager.sceneLoaded += new UnityAction<Scene,LoadSceneMode>(this.OnSceneLoaded);
		SceneManager.sceneUnloaded += new UnityAction<Scene>(this.OnSceneUnloaded);
	}

	private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		this.LoadTroopsForFaction(this.currentFaction, this.useTopDownTroops, true, false);
	}

	private void OnSceneUnloaded(Scene scene)
	{
		// Parked troops are pooled without ToLimbo and with bosses kept; traps are still destroyed
		// by DisposeTroop.
		this.UnloadTroopsFromList(this.troopsToCleanUp);
		this.troopsToCleanUp.Clear();
	}

	private void Initialize()
	{
		// Keeps the manager and its pooled children alive across scene loads.
		UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
		this.troopsCreated = 0;
		this.troopsDefeated = 0;
		this.typesToSummaries.Clear();
		this.troopTypesToPrefab.Clear();
		// Faction tables and maxima are rebuilt from scratch, so a second Initialize call does not
		// merge with old data.
		this.troopsByLevel = new Dictionary<int, List<TroopType>>[(int)TroopFaction.Last];
		this.currentTroopsByLevel.Clear();
		this.maxTroopLevelByFaction = new int[(int)TroopFaction.Last];
		this.currentTroopMaxLevel = 0;
		this.useTopDownTroops = false;
		for (int i = 0; i < this.troopsPrefabs.Length; i++)
		{
			Troop troop = this.troopsPrefabs[i];
			int factionIndex = (int)troop.faction;
			this.typesToSummaries[troop.type] = new TroopSummary(troop.gameObject);
			// Dictionary.Add throws on a repeated key, so each prefab in troopsPrefabs needs its
			// own type.
			this.troopTypesToPrefab.Add(troop.type, troop);
			if (!this.troopsPool.ContainsKey(troop.type))
			{
				this.troopsPool.Add(troop.type, new Stack<Troop>(10));
			}
			// Tracks the highest level per faction; GetTroopsTypeByLevel uses it as the upper
			// bound and wrap point.
			this.maxTroopLevelByFaction[factionIndex] = Mathf.Max(this.maxTroopLevelByFaction[factionIndex], troop.level);
			Dictionary<int, List<TroopType>> levelsToTypes = this.troopsByLevel[factionIndex];
			if (levelsToTypes == null)
			{
				levelsToTypes = new Dictionary<int, List<TroopType>>(10);
			}
			if (levelsToTypes.ContainsKey(troop.level))
			{
				levelsToTypes[troop.level].Add(troop.type);
				// useTopDownTroops was just set to false, so during Initialize only prefabs
				// without TopDown enter currentTroopsByLevel, and this is done for prefabs of
				// every faction.
				if (this.useTopDownTroops == TroopAttributesUtils.Contains(troop.attributes, TroopAttributes.TopDown))
				{
					if (!this.currentTroopsByLevel.ContainsKey(troop.level))
					{
						this.currentTroopsByLevel[troop.level] = new List<TroopType>();
					}
					this.currentTroopsByLevel[troop.level].Add(troop.type);
				}
			}
			else
			{
				List<TroopType> list = new List<TroopType>();
				list.Add(troop.type);
				levelsToTypes[troop.level] = list;
				if (this.useTopDownTroops == TroopAttributesUtils.Contains(troop.attributes, TroopAttributes.TopDown))
				{
					list = new List<TroopType>();
					list.Add(troop.type);
					this.currentTroopsByLevel[troop.level] = list;
				}
			}
			this.troopsByLevel[factionIndex] = levelsToTypes;
			// Lower levels get more pooled copies: level 1 gives floor(4.5^1.8) = 14, level 2
			// gives 9, level 3 gives 5, level 4 gives 2, and level 5 or above gives 1.
			int preInstanceCount = this.PreInstanceAmount(troop.level);
			List<Troop> preBuiltTroops = new List<Troop>(preInstanceCount);
			// All copies are built before any is returned to the pool; disposing inside this loop
			// would make the next ConstructTroop pop the same instance again. Each ConstructTroop
			// here also raises bossCreatedListeners for boss prefabs.
			for (int j = 0; j < preInstanceCount; j++)
			{
				Troop item;
				this.ConstructTroop(troop.type, out item);
				preBuiltTroops.Add(item);
			}
			for (int k = 0; k < preInstanceCount; k++)
			{
				// Disposing here neither calls ToLimbo nor destroys bosses, so pre-built bosses
				// stay pooled.
				this.DisposeTroop(preBuiltTroops[k], false, false);
			}
		}
		// The pooled copies are not alive: they are not counted as created.
		this.troopsCreated = 0;
	}

	public static bool CheckResult(TroopManager.TroopConstructionResult result)
	{
		return result == TroopManager.TroopConstructionResult.OK;
	}

	protected int PreInstanceAmount(int troopLevel)
	{
		// Subtracting from 5.5 and clamping at 1 makes every level of 5 or more round to a single
		// copy.
		return Mathf.FloorToInt(Mathf.Pow(Mathf.Max(1f, 5.5f - (float)troopLevel), 1.8f));
	}

	private void OnDestroy()
	{
		// Removing a freshly created delegate works because C# delegate equality compares target
		// and method.
		SceneManager.sceneLoaded -= new UnityAction<Scene,LoadSceneMode>(this.OnSceneLoaded);
		SceneManager.sceneUnloaded -= new UnityAction<Scene>(this.OnSceneUnloaded);
		// Only the registered singleton clears the static reference; a destroyed duplicate leaves
		// it intact.
		if (TroopManager.mInstance == this)
		{
			TroopManager.instance = null;
		}
	}

	private void Update()
	{
		float time = InGameTime.time;
		int i = 0;
		// Scans from the front and stops at the first entry not yet due; the due prefix is then
		// removed in one RemoveRange call instead of shifting the list once per troop.
		while (i < this.troopsToDeathTime.Count)
		{
			TroopManager.TroopToDeathTime troopToDeathTime = this.troopsToDeathTime[i];
			if (troopToDeathTime.deathTime > time)
			{
				break;
			}
			Troop troop = troopToDeathTime.troop;
			// Delayed disposals notify the troop through ToLimbo but keep bosses pooled rather
			// than destroying them.
			this.DisposeTroop(troop, false, true);
			i++;
		}
		if (i > 0)
		{
			this.troopsToDeathTime.RemoveRange(0, i);
		}
	}

	public Troop GetPrefabForTroopType(TroopType troopType)
	{
		return this.troopTypesToPrefab.Get(troopType);
	}

	public TroopManager.TroopConstructionResult ConstructTroop(TroopType troopType, out Troop troop)
	{
		// Counted up front and taken back at the end if no troop could be produced.
		this.troopsCreated++;
		troop = null;
		// A missing pool entry is created here so the type has a stack ready for when the troop is
		// disposed.
		if (this.troopsPool.ContainsKey(troopType))
		{
			Stack<Troop> stack = this.troopsPool[troopType];
			if (stack != null && stack.Count > 0)
			{
				// A reused troop is popped as it was pooled, deactivated and uninitialized, with its
				// prefab's full health back. Reactivating and setting it up is left to the caller.
				troop = stack.Pop();
				// Pooled instances live under the manager's transform; detaching moves them back
				// to the scene root.
				troop.transform.parent = null;
				if (troop.damageable != null)
				{
					troop.damageable.initialHealth = this.troopTypesToPrefab[troopType].damageable.initialHealth;
					troop.damageable.Initialize();
				}
				this.NotifyBossCreated(troop);
				return TroopManager.TroopConstructionResult.OK;
			}
		}
		else
		{
			this.troopsPool.Add(troopType, new Stack<Troop>(10));
		}
		// The indexer requires troopType to be registered in troopTypesToPrefab; Other is returned
		// only when the registered prefab entry is null.
		Troop troop2 = this.troopTypesToPrefab[troopType];
		if (troop2 != null)
		{
			// Instantiated under the manager's transform and then detached to the root, so a new
			// troop ends up parented the same way as a reused one.
			troop = GARNOVO.GameObjectUtils.Instantiate<Troop>(troop2.gameObject, true, base.transform);
			troop.transform.parent = null;
			this.NotifyBossCreated(troop);
			return TroopManager.TroopConstructionResult.OK;
		}
		this.troopsCreated--;
		return TroopManager.TroopConstructionResult.Other;
	}

	protected void NotifyBossCreated(Troop troop)
	{
		if (TroopAttributesUtils.Contains(troop.attributes, TroopAttributes.Boss) && this.bossCreatedListeners != null)
		{
			this.bossCreatedListeners(troop);
		}
	}

	public void DestroyTroop(Troop troop, float seconds)
	{
		if (troop == null)
		{
			return;
		}
		// Counted before any disposal path, so troopsAlive drops even while the troop waits in a
		// delayed or parked list.
		this.troopsDefeated++;
		if (TroopAttributesUtils.Contains(troop.attributes, TroopAttributes.Boss))
		{
			this.OnBossKilled(troop);
		}
		// A positive delay defers disposal to Update, a negative delay parks the troop until the
		// next scene unload, and zero disposes it at once.
		if (seconds > 0f)
		{
			this.troopsToDeathTime.Add(new TroopManager.TroopToDeathTime(InGameTime.time + seconds, troop));
		}
		else if (seconds < 0f)
		{
			this.troopsToCleanUp.Add(troop);
		}
		else
		{
			this.DisposeTroop(troop, true, true);
		}
	}

	public void DestroyTroop(Troop troop, bool shouldWait = false)
	{
		// shouldWait maps to the positive delay timeToWaitBeforeDestroying (0.02 by default),
		// otherwise to 0 for immediate disposal.
		this.DestroyTroop(troop, (!shouldWait) ? 0f : this.timeToWaitBeforeDestroying);
	}

	protected void DisposeTroop(Troop troop, bool destroyBosses = true, bool notifyTroop = true)
	{
		// Guards against null and against troops whose transform is already gone.
		if (troop == null || troop.transform == null)
		{
			return;
		}
		// Reparenting under the manager happens before deactivation so pooled troops are kept
		// together and survive scene loads with the manager.
		troop.transform.parent = base.transform;
		if (notifyTroop)
		{
			troop.ToLimbo();
		}
		troop.gameObject.SetActive(false);
		troop.Unitialize();
		Stack<Troop> stack = null;
		if (this.troopsPool.ContainsKey(troop.type))
		{
			stack = this.troopsPool[troop.type];
		}
		if (stack == null)
		{
			stack = new Stack<Troop>(10);
			this.troopsPool[troop.type] = stack;
		}
		// The Contains check keeps a troop that is disposed twice from being pushed twice and
		// handed out to two callers.
		if (!stack.Contains(troop))
		{
			// Traps are always destroyed instead of pooled, and bosses are destroyed only when
			// destroyBosses is true; every other troop is returned to its pool.
			if (TroopAttributesUtils.Contains(troop.attributes, TroopAttributes.Trap))
			{
				UnityEngine.Object.Destroy(troop.gameObject);
			}
			else if (destroyBosses && TroopAttributesUtils.Contains(troop.attributes, TroopAttributes.Boss))
			{
				UnityEngine.Object.Destroy(troop.gameObject);
			}
			else
			{
				stack.Push(troop);
			}
		}
	}

	protected void OnBossKilled(Troop troop)
	{
		if (this.bossKilledListeners != null)
		{
			this.bossKilledListeners(troop);
		}
	}

	public TroopSummary GetTroopDataSummary(TroopType troopType)
	{
		// An unknown type yields a freshly constructed empty summary rather than null.
		if (this.typesToSummaries.ContainsKey(troopType))
		{
			return this.typesToSummaries[troopType];
		}
		return new TroopSummary();
	}

	public List<TroopType> GetTroopsTypeByLevel(int troopLevel, bool useRandomFaction = false)
	{
		// A positive cap below troopLevel short-circuits to an empty list; the faction index
		// chosen below only supplies maxLevel, while the lists themselves come from
		// currentTroopsByLevel.
		if (this.currentTroopMaxLevel > 0 && troopLevel > this.currentTroopMaxLevel)
		{
			return new List<TroopType>();
		}
		int factionIndex = this.currentFactionInt;
		if (useRandomFaction)
		{
			// The Randoms faction's table is read instead of the current faction's.
			factionIndex = (int)TroopFaction.Randoms;
		}
		// A faction value outside the troopsByLevel array yields an empty result instead of an
		// index error.
		if (factionIndex >= this.troopsByLevel.Length)
		{
			return new List<TroopType>();
		}
		// A faction with no prefabs has a maxLevel of 0, so the loop never runs and an empty list
		// is returned.
		int maxLevel = this.maxTroopLevelByFaction[factionIndex];
		int i = troopLevel;
		int levelsTried = 0;
		// The search starts at troopLevel and walks upward. After the faction's max level it wraps
		// around to 1, trying at most maxLevel levels. Example: with max 4 and a request for 3, it
		// tries 3, 4, 1 and 2. The first non-empty level in currentTroopsByLevel wins, and the
		// live list is returned.
		while (i <= maxLevel && levelsTried < maxLevel)
		{
			if (this.currentTroopsByLevel.ContainsKey(i))
			{
				return this.currentTroopsByLevel[i];
			}
			if (i == maxLevel)
			{
				i = 0;
			}
			i++;
			levelsTried++;
		}
		return new List<TroopType>();
	}

	public void LoadTroopsForFaction(TroopFaction faction, bool loadTopDownTroops = false, bool useRandoms = true, bool forceReset = false)
	{
		// Does nothing when the faction and top-down mode are unchanged, unless forceReset is set.
		if (this.useTopDownTroops == loadTopDownTroops && this.currentFaction == faction && !forceReset)
		{
			return;
		}
		this.useTopDownTroops = loadTopDownTroops;
		this.currentFaction = faction;
		// Switching factions restarts the created and defeated counters and restores the full
		// attribute mask.
		this.troopsCreated = 0;
		this.troopsDefeated = 0;
		this.currentAttributesAllowed = (TroopAttributes.Ground | TroopAttributes.Crawler | TroopAttributes.Flying | TroopAttributes.Shooting | TroopAttributes.Boss | TroopAttributes.Teleport | TroopAttributes.Companion | TroopAttributes.Trap | TroopAttributes.TopDown);
		if (!this.useTopDownTroops)
		{
			// Outside top-down mode the TopDown bit is masked out of the allowed attributes.
			this.currentAttributesAllowed &= TroopAttributesUtils.GetComplimentary(TroopAttributes.TopDown);
		}
		this.currentTroopsByLevel.Clear();
		// The faction's table must exist, meaning the faction has at least one prefab; only types
		// whose TopDown flag matches the current mode are copied.
		Dictionary<int, List<TroopType>>.Enumerator enumerator = this.troopsByLevel[this.currentFactionInt].GetEnumerator();
		while (enumerator.MoveNext())
		{
			int key = enumerator.Current.Key;
			List<TroopType> list;
			if (this.currentTroopsByLevel.ContainsKey(key))
			{
				list = this.currentTroopsByLevel[key];
			}
			else
			{
				list = new List<TroopType>(10);
				this.currentTroopsByLevel.Add(key, list);
			}
			List<TroopType> value = enumerator.Current.Value;
			for (int i = 0; i < value.Count; i++)
			{
				TroopType troopType = value[i];
				if (this.troopTypesToPrefab.ContainsKey(troopType))
				{
					Troop troop = this.troopTypesToPrefab[troopType];
					if (this.useTopDownTroops == TroopAttributesUtils.Contains(troop.attributes, TroopAttributes.TopDown))
					{
						list.Add(troopType);
					}
				}
			}
		}
		// Randoms types are merged into the same level lists as the faction's own types, still
		// filtered by mode.
		if (useRandoms)
		{
			enumerator = this.troopsByLevel[(int)TroopFaction.Randoms].GetEnumerator();
			while (enumerator.MoveNext())
			{
				int key = enumerator.Current.Key;
				List<TroopType> list;
				if (this.currentTroopsByLevel.ContainsKey(key))
				{
					list = this.currentTroopsByLevel[key];
				}
				else
				{
					list = new List<TroopType>(10);
					this.currentTroopsByLevel.Add(key, list);
				}
				List<TroopType> value = enumerator.Current.Value;
				for (int j = 0; j < value.Count; j++)
				{
					TroopType troopType = value[j];
					if (this.troopTypesToPrefab.ContainsKey(troopType))
					{
						Troop troop = this.troopTypesToPrefab[troopType];
						if (this.useTopDownTroops == TroopAttributesUtils.Contains(troop.attributes, TroopAttributes.TopDown))
						{
							list.Add(troopType);
						}
					}
				}
			}
		}
	}

	public void AddTroopTypesForLevel(TroopType[] troopTypes)
	{
		if (troopTypes == null || troopTypes.Length == 0)
		{
			return;
		}
		for (int i = 0; i < troopTypes.Length; i++)
		{
			TroopType troopType = troopTypes[i];
			TroopSummary troopDataSummary = this.GetTroopDataSummary(troopType);
			if (troopDataSummary != null)
			{
				// There is no duplicate check, so a type already listed is added again;
				// RemoveTroopTypeForLevel then removes one copy per call.
				if (this.currentTroopsByLevel.ContainsKey(troopDataSummary.level))
				{
					this.currentTroopsByLevel[troopDataSummary.level].Add(troopType);
				}
				else
				{
					List<TroopType> list = new List<TroopType>(5);
					list.Add(troopType);
					this.currentTroopsByLevel.Add(troopDataSummary.level, list);
				}
			}
		}
	}

	public void RemoveTroopTypesForLevel(TroopType[] troopTypes)
	{
		if (troopTypes == null || troopTypes.Length == 0)
		{
			return;
		}
		for (int i = 0; i < troopTypes.Length; i++)
		{
			this.RemoveTroopTypeForLevel(troopTypes[i]);
		}
	}

	public void FilterTroopsAttributes(TroopAttributes attributesForbidden)
	{
		// Besides removing matching types, the forbidden bits stay cleared in
		// currentAttributesAllowed for later calls.
		if (attributesForbidden == TroopAttributesUtils.None)
		{
			return;
		}
		this.currentAttributesAllowed = (this.currentAttributesAllowed & ~attributesForbidden);
		Dictionary<int, List<TroopType>>.Enumerator enumerator = this.currentTroopsByLevel.GetEnumerator();
		while (enumerator.MoveNext())
		{
			// Levels above a positive cap are left untouched.
			if (this.currentTroopMaxLevel <= 0 || this.currentTroopMaxLevel >= enumerator.Current.Key)
			{
				List<TroopType> value = enumerator.Current.Value;
				for (int i = 0; i < value.Count; i++)
				{
					TroopType troopType = value[i];
					if (this.troopTypesToPrefab.ContainsKey(troopType))
					{
						Troop troop = this.troopTypesToPrefab[troopType];
						// RemoveAt shifts the later items down, so i is decremented to revisit the
						// same index after a removal. Only the enumerated lists are changed, never
						// the dictionary, which keeps the enumerator valid.
						if (TroopAttributesUtils.ContainsAny(troop.attributes, attributesForbidden) && this.RemoveTroopTypeForLevel(troopType))
						{
							i--;
						}
					}
				}
			}
		}
	}

	public void AddTroopsAttributes(TroopAttributes attributes)
	{
		if (attributes == TroopAttributesUtils.None)
		{
			return;
		}
		this.currentAttributesAllowed |= attributes;
		// Only the current faction's own table is scanned, so Randoms types are not restored here;
		// the Contains check avoids duplicates, and empty level entries may be created.
		Dictionary<int, List<TroopType>>.Enumerator enumerator = this.troopsByLevel[this.currentFactionInt].GetEnumerator();
		while (enumerator.MoveNext())
		{
			int key = enumerator.Current.Key;
			List<TroopType> list;
			if (this.currentTroopsByLevel.ContainsKey(key))
			{
				list = this.currentTroopsByLevel[key];
			}
			else
			{
				list = new List<TroopType>(10);
				this.currentTroopsByLevel.Add(key, list);
			}
			List<TroopType> value = enumerator.Current.Value;
			for (int i = 0; i < value.Count; i++)
			{
				TroopType troopType = value[i];
				if (this.troopTypesToPrefab.ContainsKey(troopType))
				{
					Troop troop = this.troopTypesToPrefab[troopType];
					if (this.useTopDownTroops == TroopAttributesUtils.Contains(troop.attributes, TroopAttributes.TopDown) && TroopAttributesUtils.ContainsAny(troop.attributes, attributes) && !list.Contains(troopType))
					{
						list.Add(troopType);
					}
				}
			}
		}
	}

	public void FilterTroopsLevel(int levelMaxLevel)
	{
		// Lowering the cap, or setting it when it was 0, only stores the value. Raising a positive
		// cap, for example from 3 to 5, re-filters every level up to 5, removing types that carry
		// any attribute outside currentAttributesAllowed.
		bool capRaised = levelMaxLevel > this.currentTroopMaxLevel && this.currentTroopMaxLevel > 0;
		this.currentTroopMaxLevel = levelMaxLevel;
		if (capRaised)
		{
			this.FilterTroopsAttributes(TroopAttributesUtils.GetComplimentary(this.currentAttributesAllowed));
		}
	}

	public bool RemoveTroopTypeForLevel(TroopType troopType)
	{
		TroopSummary troopDataSummary = this.GetTroopDataSummary(troopType);
		if (troopDataSummary != null && this.currentTroopsByLevel.ContainsKey(troopDataSummary.level))
		{
			List<TroopType> list = this.currentTroopsByLevel[troopDataSummary.level];
			// Only the first matching entry at the summary's level is removed, and the return
			// value reports whether one was found.
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i] == troopType)
				{
					list.RemoveAt(i);
					return true;
				}
			}
		}
		return false;
	}

	public TroopType[] CurrentTroopTypes(TroopType[] additionalTypes, TroopType[] forbiddenTypes_, bool useRandoms = true, TroopAttributes attributesAllowed = TroopAttributesUtils.None, TroopAttributes attributesForced = TroopAttributesUtils.None, int minLevel = -1, int maxLevel = -1)
	{
		// Both arrays must be non-null, because the List and HashSet constructors throw on null.
		// additionalTypes are copied first and are not checked against forbidden.
		List<TroopType> result = new List<TroopType>(additionalTypes);
		HashSet<TroopType> forbidden = new HashSet<TroopType>(forbiddenTypes_);
		// Requested bounds are clamped to the cap. For example, minLevel -1, maxLevel 6 and a cap
		// of 4 give levels 1 to 4, while maxLevel 0 with no cap leaves the upper bound open.
		if (maxLevel <= 0)
		{
			maxLevel = this.currentTroopMaxLevel;
		}
		else if (this.currentTroopMaxLevel > 0)
		{
			maxLevel = Mathf.Min(maxLevel, this.currentTroopMaxLevel);
		}
		if (minLevel <= 0)
		{
			minLevel = 1;
		}
		if (!TroopAttributesUtils.AreEqual(attributesAllowed, TroopAttributesUtils.None))
		{
			Dictionary<int, List<TroopType>>.Enumerator enumerator = this.currentTroopsByLevel.GetEnumerator();
			while (enumerator.MoveNext())
			{
				int key = enumerator.Current.Key;
				if (minLevel <= 0 || minLevel <= key)
				{
					if (maxLevel <= 0 || maxLevel >= key)
					{
						List<TroopType> value = enumerator.Current.Value;
						for (int i = 0; i < value.Count; i++)
						{
							TroopType troopType = value[i];
							if (this.troopTypesToPrefab.ContainsKey(troopType) && !forbidden.Contains(troopType))
							{
								Troop troop = this.troopTypesToPrefab[troopType];
								if (useRandoms || troop.faction != TroopFaction.Randoms)
								{
									// Here the allowed set is passed first to Contains, the
									// reverse argument order of the forced pass below.
									if (TroopAttributesUtils.Contains(attributesAllowed, troop.attributes))
									{
										result.Add(troopType);
									}
								}
							}
						}
					}
				}
			}
		}
		if (!TroopAttributesUtils.AreEqual(attributesForced, TroopAttributesUtils.None))
		{
			// The forced pass reads the faction's full table rather than currentTroopsByLevel, so
			// it can return types that were filtered out. It ignores minLevel, and types found by
			// both passes appear twice in the result.
			Dictionary<int, List<TroopType>>.Enumerator enumerator = this.troopsByLevel[(int)this.currentFaction].GetEnumerator();
			while (enumerator.MoveNext())
			{
				if (maxLevel <= 0 || maxLevel >= enumerator.Current.Key)
				{
					List<TroopType> value = enumerator.Current.Value;
					for (int j = 0; j < value.Count; j++)
					{
						TroopType troopType = value[j];
						if (this.troopTypesToPrefab.ContainsKey(troopType) && !forbidden.Contains(troopType))
						{
							Troop troop = this.troopTypesToPrefab[troopType];
							if (this.useTopDownTroops == TroopAttributesUtils.Contains(troop.attributes, TroopAttributes.TopDown))
							{
								if (useRandoms || troop.faction != TroopFaction.Randoms)
								{
									if (TroopAttributesUtils.Contains(troop.attributes, attributesForced))
									{
										result.Add(troopType);
									}
								}
							}
						}
					}
				}
			}
		}
		return result.ToArray();
	}

	public void UnloadTroopsFromArray(Troop[] troops)
	{
		foreach (Troop troop in troops)
		{
			// Disposes without ToLimbo and keeps bosses pooled; the caller's array is not
			// modified.
			this.DisposeTroop(troop, false, false);
		}
	}

	public void UnloadTroopsFromList(List<Troop> troops)
	{
		for (int i = 0; i < troops.Count; i++)
		{
			int count = troops.Count;
			this.DisposeTroop(troops[i], false, false);
			// If disposing shortens the list, i moves back by the number of removed items so that
			// no entry is skipped.
			i -= count - troops.Count;
		}
	}

	public static string CurrentFactionNameKey()
	{
		// Checks instanceAvailable first, so asking for the name never creates a manager.
		if (!TroopManager.instanceAvailable)
		{
			return "TEAM_UNKNOWN_NAME";
		}
		TroopFaction currentFaction = TroopManager.instance.currentFaction;
		switch (currentFaction)
		{
		case TroopFaction.Infecteds:
			return "TEAM_INFECTED_NAME";
		case TroopFaction.MadMax:
			return "TEAM_MADMAX_NAME";
		case TroopFaction.Robots:
			return "TEAM_ROBOTS_NAME";
		case TroopFaction.Randoms:
			return "TEAM_RANDOMS_NAME";
		default:
			return "TEAM_UNKNOWN_NAME";
		}
	}

	public bool ExistsTroop(TroopType troopType)
	{
		return this.troopTypesToPrefab.ContainsKey(troopType);
	}

	/// <summary>
	/// ConstructTroop as shown returns only OK or Other.
	/// </summary>
	public enum TroopConstructionResult
	{
		OK,
		NullTroop,
		ActiveTroop,
		Other
	}

	/// <summary>
	/// One pending delayed disposal: the troop and the InGameTime value at which Update disposes
	/// it.
	/// </summary>
	public struct TroopToDeathTime
	{
		public float deathTime;

		public Troop troop;

		public TroopToDeathTime(float deathTime, Troop troop)
		{
			this = default(TroopManager.TroopToDeathTime);
			this.deathTime = deathTime;
			this.troop = troop;
		}
	}

	public delegate void BossEvent(Troop troop);
}

/*
 * Enemy nest that keeps a population of troops around itself. Initialize queues numberOfTroops
 * levels shaped by levelsDistributionCurve. While spawning, Update takes one level at a time and
 * asks the troop spawner for a troop up to that level, and each troop's death queues its level
 * again so it is replaced. The hive passes detected targets and its own attacker on to its live
 * troops, and ends when its Damageable dies or its district becomes controlled.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class EnemyHive : MonoBehaviour {
	public delegate void HiveEvent(EnemyHive hive);
	public delegate void MonsterEvent(EnemyHive hive, Troop monster);

	protected float nextTimeToSpawn;

    ////////////////////////
    // Enemies and levels //
    ////////////////////////

	[FormerlySerializedAs("troopGenerator")]
	public TroopSpawner troopSpawner;
	public int numberOfTroops = 50;
	public int maxTroopLevel = 5;
	public TargetsRangeDetector rangeDetector;

	public TroopType monsterTroopType;

	public AnimationCurve levelsDistributionCurve = new AnimationCurve(new Keyframe(-1.0f, 0.0f, 0.0f, 1.0f), new Keyframe(0.0f, 1.0f, 1.0f, -1.0f), new Keyframe(1.0f, 0.0f, -1.0f, 0.0f));

	[SerializeField]
	public Vector3 centerOfArea = Vector3.zero;
	[SerializeField]
	public float radiusOfArea = 0.0f;
	public float secondsBetweenEnemies = 0.2f;
	public float minDistanceToHiveInArea = 1.5f;

	public int zipCode = 0;
	protected bool districtIsControlled = false;

	////////////////////////
	// Graphical Parts    //
	////////////////////////
	public Renderer shitAreaRenderer;
	protected Material shitAreaMaterial;

	public HiveEvent startSpawnListeners, stopSpawnListeners, finishListeners;
	public MonsterEvent monsterListeners;

	[Tooltip("Called when a monster is created")]
	public UnityEvent monsterEvent;

    /////////////////////
    // Private members //
    /////////////////////
	protected HashSet<Troop> troops = new HashSet<Troop>();
	/// <summary>
	/// Levels still to spawn, in order; OnTroopDead refills it, so it stays empty only while the
	/// whole population is out.
	/// </summary>
	protected Queue<int> levelOfTroopsPending = new Queue<int>();

	public Damageable damageable;
	public int troopsAlive => troops.Count;
	
	public bool isFinished => damageable != null && damageable.isDead;

	protected bool mShouldSpawn = false;
	/// <summary>
	/// Repeated values are ignored, so listeners fire only on a real change. Enabling the component
	/// is what lets Update spawn, and the animator is touched only when its object is active in the
	/// hierarchy.
	/// </summary>
	public bool shouldSpawn {
		get => mShouldSpawn;
		set {
			if(mShouldSpawn == value) return;
		
			mShouldSpawn = value;

			enabled = value;
			if(animator != null && animator.gameObject.activeInHierarchy) {
				animator.SetBool(HashedParameters.B_ACTIVE, mShouldSpawn);
			}

			if(mShouldSpawn) {
				if(startSpawnListeners != null) startSpawnListeners(this);
			} 
			else {
				if(stopSpawnListeners != null) stopSpawnListeners(this);
			}
		}
	}

	protected Animator animator;

	public GameObject hiveFinishedPrefab;

	public Collider2D collider;

	// Use this for initialization
	private void Awake() {
		animator = GetComponentInChildren<Animator>();

		if(damageable == null) damageable = GetComponent<Damageable>();

		if(damageable != null) {
			damageable.listeners += OnEntityDead;
			damageable.listenersDamage += OnEntityDamaged; 
		}
	}

	// Use this for initialization
	private void Start () {
		if(shitAreaRenderer != null) {
			shitAreaMaterial = shitAreaRenderer.material;
		}

		// The shouldSpawn setter skips unchanged values, so the initial false state has to be
		// applied here by hand.
		if(!shouldSpawn) {
			enabled = false;

			if(animator != null)
				animator.SetBool(HashedParameters.B_ACTIVE, mShouldSpawn);
		}

		InfestationManager.instance.HiveCreated(this);
	}

	private void OnDestroy() {
		shouldSpawn = false;

		if(damageable != null) damageable.listeners -= OnEntityDead;

		Troop[] troopsArray = new Troop[troops.Count];
		troops.CopyTo(troopsArray);
		for(int i = 0; i < troopsArray.Length; ++i) {
			Troop troop = troopsArray[i];

			if(troop != null) troop.troopDefeatedListeners -= OnTroopDead;
		}

		if(rangeDetector != null) rangeDetector.listeners -= OnTargetDetected;
	}

    public void Initialize(ZipCodeController zipController) {
		if(zipController != null) zipCode = zipController.ZipCodeForPosition(transform.position);

		// Positions are spread evenly over [0,1): with 50 troops they are 0, 0.02, ..., 0.98, and
		// GetLevelForPosition turns each into a level.
		float step = 1.0f/numberOfTroops;
		for(int i = 0; i < numberOfTroops; ++i) {
			AddPendingTroopLevel(GetLevelForPosition(i*step));
		}

		nextTimeToSpawn = InGameTime.time;

		if(rangeDetector != null) {
			rangeDetector.listeners -= OnTargetDetected;
			rangeDetector.listeners += OnTargetDetected;
		}
    }

	public void SpawnEnemy(int level) {
		if(troopSpawner == null) return;
		if(isFinished) return;

		Troop troop = troopSpawner.CreateRandomTroopWithMaxLevel(level, true);

		if(troop != null) {
			troop.troopDefeatedListeners += OnTroopDead;

			// Added before to avoid instant removing
			troops.Add(troop);

			// When targets are already in range, the new troop is told right away instead of
			// waiting for the next detection event.
			if(rangeDetector != null) {
				rangeDetector.CheckTargets();
				if(rangeDetector.targetsDetected > 0) troop.OnTargetDetected(rangeDetector);
			}

            TopDownTroop t = troop as TopDownTroop;
            if(t != null) t.hive = this;
		}
	}

	// Update is called once per frame
	void Update() {
		// With nothing queued the component switches itself off; AddPendingTroopLevel turns it
		// back on while spawning is wanted.
		if(levelOfTroopsPending.Count == 0) {
			enabled = false;
			return;
		}

		if(nextTimeToSpawn < InGameTime.time) {
			nextTimeToSpawn = InGameTime.time + secondsBetweenEnemies;

			SpawnEnemy(levelOfTroopsPending.Dequeue());
		}
	}

	/// <summary>
	/// Interpolates between level 1 and maxTroopLevel by the curve value. With the default
	/// tent-shaped curve and maxTroopLevel 5, position 0.5 reads 1 and gives level 5, while
	/// position 0 reads 0 and gives level 1, so troops in the middle of the queue are the
	/// strongest.
	/// </summary>
	protected int GetLevelForPosition(float position) {
		// Evaluates on [-1, 1]
		float curveValue = levelsDistributionCurve.Evaluate((position*2.0f)-1.0f);

		return Mathf.Clamp(Mathf.RoundToInt(Mathf.Lerp(1.0f, maxTroopLevel, curveValue)), 0, maxTroopLevel);
	}

	// Destroyed
	protected void OnEntityDead(Damageable damaged) {
		if(animator != null) animator.SetTrigger(HashedParameters.TR_DESTROY);
		CleanUp();
		if(finishListeners != null) finishListeners(this);
	}

	protected void CleanUp() {
		// Unparents the area renderer when it sits on another object, so destroying the hive does
		// not take it along.
		if(shitAreaRenderer != null && shitAreaRenderer.transform != transform){
			shitAreaRenderer.transform.parent = null;
		}

		// remove listeners!
		Troop[] troopsArray = new Troop[troops.Count];
		troops.CopyTo(troopsArray);
		for(int i = 0; i < troopsArray.Length; ++i) {
			Troop troop = troopsArray[i];

			if(troop != null) troop.troopDefeatedListeners -= OnTroopDead;
		}
	}

    protected void OnEntityDamaged(Damageable damaged, int amount, Vector3 impactPoint, Vector3 damageDirection) {
		// With no known attacker nothing is retargeted; otherwise every TopDownTroop of the hive
		// is set to attack it. The loop runs over a copy of the set rather than the live one.
		if(damaged.lastAttacker == null) return;

		Troop[] troopsInside = new Troop[troops.Count];
		troops.CopyTo(troopsInside);
		for(int i = 0; i < troopsInside.Length; ++i) {
			TopDownTroop troop = troopsInside[i] as TopDownTroop;
			if(troop != null) {
				troop.SetAttackTarget(damaged.lastAttacker);
			}
		}
	}

	public void UpdateThreat(float ratio) {
		if(shitAreaMaterial != null) shitAreaMaterial.SetFloat("_Threshold", ratio);
	}

	protected void OnTroopDead(Troop troop) {
		// Unity's == reports a destroyed hive as null, so a late troop callback does nothing then.
		// Otherwise the dead troop's level is queued again so that troop gets replaced.
		if(this == null) return;

		troops.Remove(troop);

		AddPendingTroopLevel(troop.level);
	}

	protected void AddPendingTroopLevel(int level) {
		levelOfTroopsPending.Enqueue(level);

		if(mShouldSpawn) enabled = true;
	}

	public Vector3 RandomPositionInArea() {
		// Takes a direction from a normalized random point in the unit sphere and a distance
		// between minDistanceToHiveInArea and radiusOfArea. It offsets centerOfArea by that vector
		// in local space and converts the result to world space.
		Vector3 randomVector = Random.insideUnitSphere.normalized*Random.Range(minDistanceToHiveInArea, radiusOfArea);

		return transform.TransformPoint(centerOfArea + randomVector);
	}

	public void OnDistrictControlled() {
		// Runs once. MoneyLootOnDeath components in children are destroyed immediately, so none is
		// left when ForceDeath runs. OnEntityDead is unsubscribed first so the forced death skips
		// the damage-death path, and LoadFinalState fires finishListeners instead. The matching
		// EnemyHive mission is marked Missed.
		if(districtIsControlled) return;

		districtIsControlled = true;

		if(collider != null) collider.enabled = false;

		MoneyLootOnDeath[] loots = GetComponentsInChildren<MoneyLootOnDeath>();
		for(int i = 0; i < loots.Length; ++i) DestroyImmediate(loots[i]);
		
		// Show special boss
		SpawnMonster();

		if(animator != null) animator.SetTrigger(HashedParameters.TR_FINISH);

		CleanUp();

		if(damageable != null) {			
			damageable.listeners -= OnEntityDead;

            damageable.ForceDeath(null);
		}

		MissionManager missionsManager = MissionManager.instance;
		if(missionsManager != null) {
			GameSessionManager gameManager = GameSessionManager.instance;

			Mission mission = missionsManager.GetMissionForCityArea(
				gameManager.currentCityArea, 	transform.position, 
				gameManager.numberOfAreas, 		Mission.MissionType.EnemyHive);

			if(mission != null) mission.state = Mission.State.Missed;
		}

		LoadFinalState();
	}

	public Troop SpawnMonster() {
		if(troopSpawner != null) {
			Troop monster = troopSpawner.CreateTroop(monsterTroopType, true);

            if(monster == null) return monster;

			if(monsterListeners != null) monsterListeners(this, monster);
			monsterEvent.Invoke();

			return monster;
		}

		return null;
	}

	public void LoadFinalState() {
		if(finishListeners != null) finishListeners(this);

		if(hiveFinishedPrefab != null) {
            GameObject instance = GARNOVO.GameObjectUtils.Instantiate(hiveFinishedPrefab, true);

			instance.transform.position = transform.position;
		}
	}

    public virtual void OnTargetDetected(TargetsRangeDetector detector) {
		if(isFinished) return;

		if(detector.targetsDetected == 0) return;

		Troop[] troopsInside = new Troop[troops.Count];
		troops.CopyTo(troopsInside);
		for(int i = 0; i < troopsInside.Length; ++i) {
			Troop troop = troopsInside[i];
			if(troop != null) {
				troop.OnTargetDetected(detector);
			}
		}
	}
}

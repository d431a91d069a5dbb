/*
 * Runs the gameplay state of a room: activation, boss creation, enemy waves and tracking when the
 * room is cleared. Activation can come from its PlayerDetector, from a neighbour's detection when
 * activateOnNeighbourSignal is set, from the level start for the initial room, or from
 * ActivateRoom. OnRoomActivated notifies listeners, creates and enables the boss, subscribes to
 * generators when notifyOnTroopsDestroyed is set, and then calls SpawnEnemies. The room counts as
 * cleared when the boss dies, if clearedWhenBossDies is set, or when both pending generators and
 * living troops reach zero.
 */
using System.Collections.Generic;
using GARNOVO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;

public class Room : MonoBehaviour
{
	public delegate void RoomEvent(Room room);

	/// <summary>
	/// Links this room to an adjacent room through an entrance on room's side. WorldPosition maps
	/// the entrance's connectPosition out of room's local space and returns zero when room or
	/// entrance is missing.
	/// </summary>
	public class RoomNeighbour
	{
		public Room room;

		public Room other;

		public RoomEntrance entrance;

		public RoomNeighbour(Room room_, Room other_, RoomEntrance entrance_)
		{
			room = room_;
			other = other_;
			entrance = entrance_;
		}

		public Vector3 WorldPosition()
		{
			if (room == null || entrance == null)
			{
				return Vector3.zero;
			}
			return room.transform.TransformPoint(entrance.connectPosition);
		}
	}

	[HideInInspector]
	public Bounds bounds;

	[SerializeField]
	protected Directions allDirections;

	[HideInInspector]
	public Directions directionsConnected;

	[HideInInspector]
	[SerializeField]
	protected bool isInitialRoom;

	[HideInInspector]
	public int x;

	[HideInInspector]
	public int y;

	[SerializeField]
	protected RoomEntrance[] mEntrances = new RoomEntrance[0];

	public Vector3[] playerSpawnPositions = new Vector3[0];

	[Tooltip("Should activate when a neighbour room detects players?")]
	[SerializeField]
	protected bool activateOnNeighbourSignal;

	[HideInInspector]
	public int branchDeepness = int.MaxValue;

	[Tooltip("Auto attach a player detector when updating the bounds of the room?")]
	[SerializeField]
	protected bool autoAttachPlayerDetector = true;

	protected Troop roomBoss;

	[Tooltip("Generates the boss when the room is enabled")]
	[FormerlySerializedAs("bossGenerator")]
	[SerializeField]
	public TroopSpawner bossSpawner;

	[HideInInspector]
	[SerializeField]
	protected PlayerDetector mDetector;

	public EnemyGenerator[] generators = new EnemyGenerator[0];

	public bool spawnEnemiesOnPlayerDetected = true;

	public bool notifyOnTroopsDestroyed;

	protected int troopsCreated;

	protected int generatorsPending;

	[Tooltip("Should be considered as cleared when the boss dies?")]
	[SerializeField]
	protected bool clearedWhenBossDies = true;

	public UnityEvent createdEvent;

	public UnityEvent activatedEvent;

	public UnityEvent clearedEvent;

	[Tooltip("Generic purpose placeholders")]
	public Transform[] auxiliarPlaceholders = new Transform[0];

	public RoomEvent clearedListeners;

	public RoomEvent activatedListeners;

	protected bool mClearedFromEnemies;

	protected bool mActivated;

	protected bool mAlreadyActivated;

	public List<RoomNeighbour> neighbours = new List<RoomNeighbour>();

	public RoomEntrance[] entrances
	{
		get
		{
			return mEntrances;
		}
		protected set
		{
			mEntrances = value;
		}
	}

	public PlayerDetector detector
	{
		get
		{
			return mDetector;
		}
		// Moves the OnPlayersDetected subscription from the old detector to the new one. Assigning
		// the same value does nothing, which is why Start and OnLevelStarted first set null and
		// then restore the detector to force a subscription.
		protected set
		{
			if (!(mDetector == value))
			{
				if (mDetector != null)
				{
					mDetector.listeners -= OnPlayersDetected;
				}
				mDetector = value;
				if (mDetector != null)
				{
					mDetector.listeners += OnPlayersDetected;
				}
			}
		}
	}

	public bool clearedFromEnemies
	{
		get
		{
			return mClearedFromEnemies;
		}
		// Only a change to true notifies clearedListeners; clearedEvent is raised separately in
		// OnRoomCleaned.
		protected set
		{
			if (mClearedFromEnemies != value)
			{
				mClearedFromEnemies = value;
				if (mClearedFromEnemies && clearedListeners != null)
				{
					clearedListeners(this);
				}
			}
		}
	}

	public bool activated
	{
		get
		{
			return mActivated;
		}
		// A change to true calls OnRoomActivated without forcing, so a room that is already
		// activated does not repeat its activation.
		set
		{
			if (mActivated != value)
			{
				mActivated = value;
				if (mActivated)
				{
					OnRoomActivated();
				}
			}
		}
	}

	public bool alreadyActivated
	{
		get
		{
			// The initial room always reports itself as already activated, so only forced calls
			// run its activation.
			return mAlreadyActivated || isInitialRoom;
		}
		set
		{
			mAlreadyActivated = value;
		}
	}

	private void Awake()
	{
		alreadyActivated = false;
	}

	private void Start()
	{
		// An empty generator list is filled from the room's children.
		if (generators.Length == 0)
		{
			generators = GetComponentsInChildren<EnemyGenerator>();
		}
		if (isInitialRoom)
		{
			LevelManager instance = LevelManager.instance;
			// If the level has already started, the handler runs now; otherwise it waits for the
			// start notification.
			if (instance.started)
			{
				OnLevelStarted();
			}
			else
			{
				instance.startListeners += OnLevelStarted;
			}
		}
		else if (detector != null)
		{
			// This subscribes a detector that was assigned in the inspector. The initial room does
			// this in OnLevelStarted instead.
			PlayerDetector playerDetector = detector;
			detector = null;
			detector = playerDetector;
		}
		createdEvent.Invoke();
		// A room without generators counts as cleared right away, which notifies clearedListeners.
		clearedFromEnemies = generators.Length == 0;
	}

	private void OnDestroy()
	{
		if (LevelManager.instanceAvailable)
		{
			LevelManager instance = LevelManager.instance;
			instance.startListeners -= OnLevelStarted;
		}
		for (int i = 0; i < generators.Length; i++)
		{
			EnemyGenerator enemyGenerator = generators[i];
			// The boss's own generator is skipped here, matching the rule used when subscribing.
			if (!(enemyGenerator == null) && !(enemyGenerator.troopSpawner == bossSpawner))
			{
				enemyGenerator.wavesSentListeners -= OnGeneratorEnded;
			}
		}
		if (roomBoss != null)
		{
			roomBoss.troopDefeatedListeners -= OnBossDefeated;
		}
	}

	protected void OnLevelStarted()
	{
		// Handles players who were already inside before the detector was subscribed.
		if (detector != null && detector.arePlayersDetected)
		{
			OnPlayersDetected(detector);
		}
		if (!isInitialRoom)
		{
			return;
		}
		if (!mAlreadyActivated)
		{
			// Forcing is required because alreadyActivated is always true for the initial room.
			OnRoomActivated(true);
		}
		if (detector != null)
		{
			PlayerDetector playerDetector = detector;
			detector = null;
			detector = playerDetector;
		}
	}

	protected void OnPlayersDetected(PlayerDetector detector)
	{
		activated = true;
		for (int i = 0; i < neighbours.Count; i++)
		{
			RoomNeighbour roomNeighbour = neighbours[i];
			if (roomNeighbour != null)
			{
				// Neighbours only react when their activateOnNeighbourSignal flag is set.
				roomNeighbour.other.OnPlayersDetectedInNeighbour(this, detector);
			}
		}
	}

	public void OnPlayersDetectedInNeighbour(Room room, PlayerDetector detector)
	{
		if (activateOnNeighbourSignal)
		{
			activated = true;
		}
	}

	public void ActivateRoom()
	{
		OnRoomActivated(true);
	}

	protected void OnRoomActivated(bool forceActivation = false)
	{
		if (alreadyActivated && !forceActivation)
		{
			return;
		}
		if (activatedListeners != null)
		{
			activatedListeners(this);
		}
		activatedEvent.Invoke();
		if (bossSpawner != null)
		{
			bossSpawner.Initialize();
			RoomTroopSpawner roomTroopSpawner = bossSpawner as RoomTroopSpawner;
			if (roomTroopSpawner == null)
			{
				roomBoss = bossSpawner.CreateAnyTroop();
			}
			else
			{
				int code = -1;
				if (MissionManager.instanceAvailable)
				{
					Mission currentMission = MissionManager.instance.currentMission;
					if (currentMission != null)
					{
						// The boss code comes from the current mission's position hash plus its
						// missionId, so the same mission gives the same code; without a mission
						// the code stays -1.
						code = Mathf.Abs(currentMission.transform.position.HashToInt() + currentMission.missionId);
					}
				}
				roomBoss = roomTroopSpawner.CreateBossWithCode(code);
			}
			if (roomBoss != null)
			{
				roomBoss.troopDefeatedListeners += OnBossDefeated;
			}
		}
		// A boss kept from an earlier activation is also re-enabled and initialised.
		if (roomBoss != null)
		{
			roomBoss.gameObject.SetActive(true);
			roomBoss.Initialize();
			roomBoss.enabled = true;
		}
		if (!spawnEnemiesOnPlayerDetected)
		{
			return;
		}
		if (notifyOnTroopsDestroyed)
		{
			// Only the generators that report an end are counted.
			generatorsPending = 0;
			// Each eligible generator adds one to the pending count, and its spawner reports each
			// troop it creates so that troop can be tracked until it is defeated.
			for (int i = 0; i < generators.Length; i++)
			{
				EnemyGenerator enemyGenerator = generators[i];
				if (!(enemyGenerator == null) && !(enemyGenerator.troopSpawner == bossSpawner))
				{
					enemyGenerator.wavesSentListeners += OnGeneratorEnded;
					generatorsPending++;
					TroopSpawner troopSpawner = enemyGenerator.troopSpawner;
					if (troopSpawner != null)
					{
						troopSpawner.troopCreatedListeners += OnTroopCreated;
					}
				}
			}
		}
		// forceActivation is passed on so that a forced activation sends waves even in a room
		// already marked as activated.
		SpawnEnemies(forceActivation);
	}

	public void SpawnEnemies(bool forceActivation = false)
	{
		if (alreadyActivated && !forceActivation)
		{
			return;
		}
		// The flag is set before waves are sent, so a repeated call without force is ignored.
		alreadyActivated = true;
		for (int i = 0; i < generators.Length; i++)
		{
			EnemyGenerator enemyGenerator = generators[i];
			if (!(enemyGenerator == null) && !(enemyGenerator.troopSpawner == bossSpawner))
			{
				enemyGenerator.SendAllWaves();
			}
		}
	}

	public Directions DirectionsOpened()
	{
		return allDirections & ~directionsConnected;
	}

	public int NumberOfEntrances()
	{
		return entrances.Length;
	}

	public void CloseEntrance(RoomEntrance entrance)
	{
		if (!(entrance == null))
		{
			directionsConnected |= entrance.entrancePosition;
			entrance.Close();
		}
	}

	public bool EntranceIsOpen(RoomEntrance entrance)
	{
		if (entrance == null)
		{
			return true;
		}
		if ((entrance.entrancePosition & directionsConnected) != 0)
		{
			return false;
		}
		return true;
	}

	public void SetAsInitialRoom()
	{
		isInitialRoom = true;
		GameSetupManager instance = GameSetupManager.instance;
		if (instance != null)
		{
			for (int i = 0; i < playerSpawnPositions.Length; i++)
			{
				instance.AddSpawningPoint(base.transform.TransformPoint(playerSpawnPositions[i]));
			}
		}
	}

	protected void OnGeneratorEnded(EnemyGenerator generator)
	{
		generatorsPending--;
		// Both counters must reach zero. For example, with two generators and one troop alive,
		// pending drops to 0 once both generators end, but clearing waits until OnTroopDefeated
		// brings the troop count to 0.
		if (troopsCreated == 0 && generatorsPending == 0)
		{
			OnRoomCleaned();
		}
	}

	public void OnRoomCleaned()
	{
		clearedFromEnemies = true;
		for (int i = 0; i < generators.Length; i++)
		{
			EnemyGenerator enemyGenerator = generators[i];
			if (enemyGenerator == null)
			{
				continue;
			}
			// Stops any waves still queued once the room is cleared, including after a boss death.
			enemyGenerator.StopWaves();
		}
		clearedEvent.Invoke();
	}

	protected void OnTroopCreated(Troop troop)
	{
		// Each created troop is counted and watched until its defeat, when OnTroopDefeated lowers
		// the count again.
		troopsCreated++;
		troop.troopDefeatedListeners += OnTroopDefeated;
	}

	protected void OnTroopDefeated(Troop troop)
	{
		troopsCreated--;
		if (troopsCreated == 0 && generatorsPending == 0)
		{
			OnRoomCleaned();
		}
	}

	protected void OnBossDefeated(Troop boss)
	{
		if (clearedWhenBossDies)
		{
			OnRoomCleaned();
		}
	}
}

using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;
using GARNOVO;

/// <summary>
/// This class creates the city scape from the given generated level data. It goes through the data generated from the leve creator and transforms them into actual prefabs, creating the final city. It also creates the cars and limit colliders. 
/// </summary>
public class CityDecorator : MonoBehaviour 
{
	/// <summary>
	/// The first static variables store the data between scene loads, as this class is attached to the game objects that change
	/// on scene load
	/// </summary>
	protected static int sessionID = -1;
	protected static int[][] prefabsUsed = new int[][] { };
	protected static int[][] roadsPrefabsUsed = new int[][] { };
	protected static int numberOfAreas = -1;
	protected static bool[][] useDefaultPrefab = new bool[][] { };
	[HideInInspector, SerializeField]
	protected static Vector2 mCellSize = Vector2.zero;

	protected static int[][] damagedBuildingsHealthLost = new int[][] { };

    /// <summary>Calculates the current progress as a percentage. </summary>
	public float progress { get { if (totalCells == 0) { return 0; } return (float)progressAbs / (float)totalCells; } }
	/// <summary>Total number of cells for the level</summary>
	public int totalCells { get; protected set; }
	/// <summary>The current progress done on the cells</summary>
	public int progressAbs { get; protected set; }

	/// <summary>References the city structure creator</summary>
	public CityStructureCreator structureCreator;
	/// <summary>The bounds of the complete level</summary>
	public Bounds levelBounds;
	/// <summary>A reference to the camera, it is used to synchronize its boundaries</summary>
	public AdaptativeOrthographicCamera adaptativeCamera;
	/// <summary>The layer of the level colliders</summary>
	public LayerMask levelCollidersLayer;

	/// <summary>The offset for the level colliders</summary>
	[SerializeField, Tooltip("Offset for the colliders from the borders")]
	protected float collidersOffset = 0.0015f;
	/// <summary>Position for the level collider's depth or z</summary>
	[SerializeField, Tooltip("Position for the colliders' depth (= z)")]
	protected float collidersDepth = 2.0f;

	/// <summary>Reference to a parent for the colliders. The parent ensures they can be created or modified without interfering with other objects</summary>
	[SerializeField, HideInInspector]
	protected GameObject collidersObject;

	/// <summary>The prefab placed on some roads to respawn troops</summary>
	public GameObject troopRespawnerPrefab;

	/// <summary>A list of available prefabs for the cells. </summary>
	public TopDownCell[] cellsPrefabs = new TopDownCell[] { };

	/// <summary>A sub-list of available cells for roads</summary>
	private TopDownCell[] roadPrefabs = new TopDownCell[] { };
	/// <summary>A sub-list of available cells for buildings</summary>
	private TopDownCell[] buildingsPrefabs = new TopDownCell[] { };
	/// <summary>A sub-list of available cells for rewards</summary>
	private TopDownCell[] rewardsPrefabs = new TopDownCell[] { };
	/// <summary>A sub-list of available cells for parks</summary>
	private TopDownCell[] parkPrefabs = new TopDownCell[] { };
	/// <summary>A sub-list of available cells for resources (not developped yet)</summary>
	private TopDownCell[] resourcesPrefabs = new TopDownCell[] { };
	/// <summary>A sub-list of available cells for the orbital cannons</summary>
	private TopDownCell[] cannonsPrefabs = new TopDownCell[] { };
	/// <summary>A sub-list of the available cells for the missions</summary>
	private TopDownCell[] missionsPrefabs = new TopDownCell[] { };
	/// <summary>A sub-list of the walls for the black market</summary>
	private TopDownCell[] blackWallsPrefabs = new TopDownCell[] { };
	/// <summary>A sub-list of the available cells for the black market ground</summary>
	private TopDownCell[] blackGroundPrefabs = new TopDownCell[] { };

	/// <summary>Probability to spawn the respawner on a road</summary>
	public float respawnerProbability = 0.1f;

	/// <summary>A list of the available prefabs for cars</summary>
	public GameObject[] carsPrefabs = new GameObject[] { };

	/// <summary>The maximum number of cars to appear on a road</summary>
	public int maxCarsPerRoad = 2;
    /// <summary>The probability to spawn a car on a road</summary>
	public float carsProbability = 0.2f;
	/// <summary>A gradient used to select one series of colors for car prefabs</summary>
	public Gradient carsColorGradient = new Gradient();

	/// <summary>The reference to the parent given to the cars</summary>
	protected GameObject carsParent;

    /// <summary>Delegate for the event CellCreatedEvent</summary>
	protected delegate TopDownCell CellConstructor(TopDownCell currentCell, TopDownCell.CellType type, TopDownCell.ConnectionType connection, int x, int y);
	/// <summary>Type for an event triggered when a cell is created. The event triggers the notifications for all its listeners</summary>
	public delegate void CellCreatedEvent(TopDownCell cell, int x, int y);
	/// <summary>Custom event triggered when the cell creation is final</summary>
    public CellCreatedEvent creationListeners;

    /// <summary>Delegate for the event DecoratorEvent</summary>
	public delegate void DecoratorEvent(CityDecorator decorator);
	/// <summary>This event is triggered when the cell creation ends. When it is triggered more operations can be done, while they are not, only partial actions are available (as most references to cells are not yet established)</summary>
	public DecoratorEvent decorationEndListeners;

	/// <summary>A reference to an event that can be configured on the inspector. The event is triggered when the level is finished, allowing to create actions that trigger at level start, like safe fades.</summary>
	public UnityEvent endEvents;

    /// <summary>A reference to the structure. The structure contains a matrix of all the cells, even those that have to be left empty or are black borders</summary>
	protected CityStructureCreator.NodeInfo[] map = new CityStructureCreator.NodeInfo[] { };
	/// <summary>The level width, in cells</summary>
	[SerializeField, HideInInspector]
	public int width;
	/// <summary>The level height, in cells</summary>
	[SerializeField, HideInInspector]
	public int height;

    /// <summary>Awake attaches the structure listener, so when the structure finished creating the cities will be decorated</summary>
	private void Awake()
    {
		if(structureCreator != null)
        {
			structureCreator.creationListeners += OnLevelCreated;
        }
    }

	/// <summary>Used to clean event listeners, preventing memory leaks</summary>
	private void OnDestroy()
    {
		if (structureCreator != null)
		{
			structureCreator.creationListeners -= OnLevelCreated;
		}
	}

    /// <summary>Used as a callback when the structure triggers its listeners, it simply calls the creation function.</summary>
    /// <param name="creator">A reference to the structure</param>
	protected void OnLevelCreated(CityStructureCreator creator)
    {
		DecorateLevel();
    }

	/// <summary>This operation destroys all the existing cells on the level and creates them from scratch based on the map created by the structure. It also refresh te cell prefabs from which they spring.</summary>
	public void DecorateLevel()
	{
		if (structureCreator == null)
		{
			return;
		}

		//Destroy current objects
		while (transform.childCount > 0)
		{
            // DestroyImmediate is used so childCount actually drops during the loop. With Destroy
            // the children would stay until the end of the frame and the loop would never end.
            DestroyImmediate(transform.GetChild(0).gameObject);
        }

		//Identify prefab types
		UpdateCellPrefabs();

		//Calculate cell size
		cellSize = GameObjectUtils.SizeOfPrefab(roadPrefabs[0].gameObject, true);

		//The dimensions and map of the generated level
		width = structureCreator.width;
        height = structureCreator.height;
		map = structureCreator.map;
		progressAbs = 0;
		totalCells = width * height;

		//Create a common parent for the roads and buildings
		GameObject buildingsParent = new GameObject();
		GameObject roadsParent = new GameObject();
		carsParent = new GameObject();
		buildingsParent.transform.parent = transform;
		buildingsParent.transform.localPosition = Vector3.zero;
		roadsParent.transform.parent = transform;
		roadsParent.transform.localPosition = Vector3.zero;
		carsParent.transform.parent = transform;
		carsParent.transform.localPosition = Vector3.zero;


		//Reference to the info of the cell during the iteration
		CityStructureCreator.NodeInfo currentCell = null;
		TopDownCell.CellType t = TopDownCell.CellType.None;

		//See if the session is new, and the data for the levels is not available
		bool clearSessionData = GameSessionManager.instance.IsSessionOld(sessionID);
		if (clearSessionData)
        {
			sessionID = GameSessionManager.instance.sessionID;
			numberOfAreas = structureCreator.numberOfAreas;
			// The arrays are indexed [row][col], that is [y][x], while map is indexed x + y *
			// width. Their sizes come from the level height and width at the time the session
			// started.
			prefabsUsed = new int[height][];
			useDefaultPrefab = new bool[height][];
			roadsPrefabsUsed = new int[height][];
			damagedBuildingsHealthLost = new int[height][];
		}

		//Create the cells
		TopDownCell cell = null;
		for (int row = 0; row < height; row++)
		{
			if (clearSessionData)
			{
				// Rows are allocated inside the cell loop, so every row exists before any Create
				// method writes to prefabsUsed[row][col] or roadsPrefabsUsed[row][col].
				prefabsUsed[row] = new int[width];
				useDefaultPrefab[row] = new bool[width];
				roadsPrefabsUsed[row] = new int[width];
				damagedBuildingsHealthLost[row] = new int[width];
			}

			for (int col = 0; col < width; col++)
			{
				currentCell = NodeAt(col, row);
				t = currentCell.type;
				// Progress counts every cell, including empty and None cells, so progress reaches
				// 1 after width * height steps.
				progressAbs++;

				switch (currentCell.type)
				{
					case TopDownCell.CellType.Building:
					case TopDownCell.CellType.OpenArea:
					case TopDownCell.CellType.RewardBuilding:
						// Each Create method writes the new tile to cell, but the value is not
						// read after the switch.
						CreateIndividualTile(col, row, currentCell.areaID, currentCell.type, buildingsParent, clearSessionData, out cell); break;
					case TopDownCell.CellType.Mission:
						CreateMissionTile(col, row, currentCell.areaID, buildingsParent, clearSessionData, out cell, currentCell.missionType); break;
					case TopDownCell.CellType.OrbitalCannon:
						CreateIndividualTile(col, row, currentCell.areaID, currentCell.type, buildingsParent, clearSessionData, out cell); break;
					case TopDownCell.CellType.Store:
						// The store case passes t, which is the same value as currentCell.type.
						CreateIndividualTile(col, row, currentCell.areaID, t, buildingsParent, clearSessionData, out cell); break;
					case TopDownCell.CellType.Road:
						CreateRoad(col, row, currentCell.areaID, buildingsParent, roadsParent, clearSessionData, out cell); break;
					case TopDownCell.CellType.BlackGateRoad:
						CreateBlackRoad(col, row, currentCell.areaID, buildingsParent, roadsParent, clearSessionData, out cell);break;
					case TopDownCell.CellType.BlackGateWall:
						CreateBlackGateWall(col, row, currentCell.areaID, buildingsParent, roadsParent, clearSessionData, out cell);break;
					// None and any type not listed, such as BlackGateTurret, leave the cell empty.
					default: break;
				}
			}
		}

		//Add the sorting order component to the new structures
		buildingsParent.transform.localPosition = Vector3.zero;
		roadsParent.transform.localPosition = Vector3.zero;

		StaticSpriteSortOrderOnXY sortOrder = buildingsParent.AddComponent<StaticSpriteSortOrderOnXY>();
		sortOrder.ForceOneTimeUpdate();

		sortOrder = roadsParent.AddComponent<StaticSpriteSortOrderOnXY>();
		sortOrder.ForceOneTimeUpdate();

		//Calculate bounds for the level
		levelBounds = new Bounds();
		// The bounds start at the roads parent's origin and span width * cellSize.x by height *
		// cellSize.y. For example, 20 by 15 cells of 1.28 units cover 25.6 by 19.2 units.
		levelBounds.min = roadsParent.transform.TransformPoint(Vector3.zero);
		levelBounds.max = roadsParent.transform.TransformPoint(new Vector3(width * cellSize.x, height * cellSize.y, 0));

		//Set camera bounds
		if (adaptativeCamera != null)
		{
			// The camera limits are pulled in by 0.25 at the min corner and by 0.75 at the max
			// corner, so they are not symmetric.
			adaptativeCamera.OverrideLimits(levelBounds.min + Vector3.one * 0.25f, levelBounds.max - Vector3.one * 0.75f, false);
		}

		//create limit colliders
		CreateLimitColliders();


		//Send the information for the player spawning and the AI layout to the game session manager
		if(GameSessionManager.instanceAvailable && clearSessionData)
        {
			CityStructureCreator.NodeInfo nfo = structureCreator.startingNode;
			GameSetupManager.instance.AddSpawningPoint(PositionForCell(nfo.x, nfo.y));	//Add a spawning point, so the player can retake control when destroyed (as long as this points are not destroyed by the enemies)

			GameSessionManager.instance.AssignMapInfo(structureCreator.map, width, height, cellSize, levelBounds, numberOfAreas, structureCreator.GetFinalPosition());
		}

		//Set progress to 100
		progressAbs = totalCells;

		//poll the listeners
		if (decorationEndListeners != null)
		{
			decorationEndListeners(this);
		}
	}

	/// <summary>Creates a set of prefabs based on the given selected area. Depending on the cell type, it gets its list different prefab lists.</summary>
	/// <param name="j">The x position of the cell on the matrix</param>
	/// <param name="i">The y position of the cell on the matrix</param>
	/// <param name="areaID">The area from which to select the correct list of cells</param>
	/// <param name="nodeType">What info this cell has, as described by the nodes</param>
	/// <param name="buildingsParent">The parent for all the cells</param>
	/// <param name="obsoleteAreaData">Is the data for this area obsolete? </param>
	/// <param name="cell">The newly created cell, it is given as an out parameter</param>
	protected void CreateIndividualTile(int j, int i, int areaID, TopDownCell.CellType nodeType, GameObject buildingsParent, bool obsoleteAreaData, out TopDownCell cell)
	{
		// Mission and BlackGateRoad have list entries here, but DecorateLevel sends those cell
		// types to their own methods. Any type not listed makes this method return with cell left
		// null.
		TopDownCell[] l = null;
		cell = null;
		switch (nodeType)
		{
			case TopDownCell.CellType.Building:
				l = buildingsPrefabs; break;
			case TopDownCell.CellType.OrbitalCannon:
				l = cannonsPrefabs; break;
			case TopDownCell.CellType.RewardBuilding:
				l = rewardsPrefabs; break;
			case TopDownCell.CellType.Mission:
				l = missionsPrefabs;break;
			case TopDownCell.CellType.OpenArea:
				l = parkPrefabs; break;
			case TopDownCell.CellType.Store:
				l = resourcesPrefabs; break;

			case TopDownCell.CellType.BlackGateRoad:
				l = blackGroundPrefabs; break;

			default:
				{
					return;
				}
		}


		//Filter the prefabs
		int prefabIndex = 0;
			
		if (obsoleteAreaData)
		{
			// This loop only ends when a random prefab is available for the area. An empty list,
			// or a list where no prefab fits the area, makes it loop forever.
			while (true)
			{
				prefabIndex = UnityEngine.Random.Range(0, l.Length);
				if (l[prefabIndex].AvailableAtArea(areaID, numberOfAreas))
				{
					prefabsUsed[i][j] = prefabIndex;
					break;
				}
			}
		}
		else
		{
			// On a reload the stored index is used as it stands. It is only valid if the prefab
			// lists keep the same order and length as when it was picked.
			prefabIndex = prefabsUsed[i][j];
		}
			
		cell = InstantiateDecorator(l[prefabIndex], j, i, areaID, buildingsParent.transform);
		// Saved damage is applied only on reloads; a freshly rolled tile starts undamaged.
		if (!obsoleteAreaData)
        {
			cell.LoadDamage(GetDamageAtTile(j, i));
        }
	}

    /// <summary>Creates a a mission cell with a particular configuration. It also asks data to the mission manager to create a coherent state across sessions. </summary>
    /// <param name="j">The x position of the cell on the matrix</param>
    /// <param name="i">The y position of the cell on the matrix</param>
    /// <param name="areaID">The area from which to select the correct list of cells</param>
    /// <param name="buildingsParent">The parent for all the cells</param>
    /// <param name="obsoleteAreaData">Is the data for this area obsolete? </param>
    /// <param name="cell">The newly created cell, it is given as an out parameter</param>
    /// <param name="mType">The mission type used to configure this cell in particular</param>
	protected void CreateMissionTile(int j, int i, int areaID, GameObject buildingsParent, bool obsoleteAreaData, out TopDownCell cell, Mission.MissionType mType)
    {
		int prefabIndex = -1;

		if (obsoleteAreaData)
		{
			MissionManager m = MissionManager.instance;
			if (m != null)
			{
				// The mission manager picks the mission for this area and position, and the prefab
				// is then matched to that mission's type, which can differ from mType.
				Mission newMission = m.GetMissionForCityArea(areaID, PositionForCell(j, i), numberOfAreas, mType, true);

				if(newMission != null)
                {
					Mission.MissionType newMissionType = newMission.missionType;
					for (int mpi = 0;mpi < missionsPrefabs.Length; mpi++)
                    {
						TopDownMissionCell mpri = missionsPrefabs[mpi] as TopDownMissionCell;
						if(mpri == null || mpri.missionType != newMissionType || !mpri.AvailableAtArea(areaID, numberOfAreas))
                        {
							continue;
                        }

						prefabIndex = mpi;
						break;
					}
                }
			}

			// If no manager, no mission, or no prefab of the same type is available here, the
			// fallback is a random mission prefab that ignores area availability.
			if(prefabIndex == -1)
            {
				prefabIndex = UnityEngine.Random.Range(0, missionsPrefabs.Length);
            }

			// Mission tiles share prefabsUsed with individual tiles. The index points into
			// missionsPrefabs, so a cell's type must stay the same for the whole session.
			prefabsUsed[i][j] = prefabIndex;
		}
		else
		{
			prefabIndex = prefabsUsed[i][j];
		}

		cell = InstantiateDecorator(missionsPrefabs[prefabIndex], j, i, areaID, buildingsParent.transform);

		if (!obsoleteAreaData)
		{
			cell.LoadDamage(GetDamageAtTile(j, i));
		}
	}

    /// <summary>Creates a road prefab based on the cell position. It must select which type of prefab to use based on the next and previous cells, and then it rotates the prefab to align them correctly. </summary>
    /// <param name="j">The x position of the cell on the matrix</param>
    /// <param name="i">The y position of the cell on the matrix</param>
    /// <param name="areaID">The area from which to select the correct list of cells</param>
    /// <param name="buildingsParent">The parent for all the cells</param>
    /// <param name="roadParent">The road parent for all the cells</param>
    /// <param name="obsoleteAreaData">Is the data for this area obsolete? </param>
    /// <param name="cell">The newly created cell, it is given as an out parameter</param>
	protected void CreateRoad(int j, int i, int areaID, GameObject buildingsParent, GameObject roadParent, bool obsoleteAreaData, out TopDownCell cell)
    {
		//Go through the neighbours to pick the correct prefab and rotate it to fit on the correct positions
		TopDownCell.CellType left = NodeTypeAt(j - 1, i);
		TopDownCell.CellType right = NodeTypeAt(j + 1, i);
		TopDownCell.CellType up = NodeTypeAt(j, i + 1);
		TopDownCell.CellType down = NodeTypeAt(j, i - 1);

		// Only plain Road neighbours count as connections. Off-map neighbours are None, and a None
		// side copies its opposite side, so a road at the map edge continues straight past the
		// border.
		bool l = left == TopDownCell.CellType.Road;
		bool r = right == TopDownCell.CellType.Road;
		bool u = up == TopDownCell.CellType.Road;
		bool d = down == TopDownCell.CellType.Road;


		if(left == TopDownCell.CellType.None)
        {
			l = r;
        }
		if (right == TopDownCell.CellType.None)
		{
			r = l;
		}

		if (up == TopDownCell.CellType.None)
		{
			u = d;
		}
		if (down == TopDownCell.CellType.None)
		{
			d = u;
		}




		int count = 0;
		if (l)
			count++;
		if (r)
			count++;
		if (u)
			count++;
		if (d)
			count++;

		// With no road neighbours at all, the cell is filled with a building instead of a road.
		if (count == 0)
        {
			//Black market roads are filled by black market cells, but some normal roads might be left opened, use default creation method if that is the case
			CreateIndividualTile(j, i, areaID, TopDownCell.CellType.Building, buildingsParent, obsoleteAreaData, out cell);
			return;
        }

		int r_length = roadPrefabs.Length;

		//Obsolete data randomizes the cells for this level
		int finalIndex = obsoleteAreaData? UnityEngine.Random.Range(0, r_length): roadsPrefabsUsed[i][j];
		float rot = 0;



		//Road endings
		if (count == 1)
		{
			if (obsoleteAreaData)
            {
				for (int k = 0; k < r_length; k++)
				{
					finalIndex++;
					if (finalIndex >= r_length)
                    {
						finalIndex -= r_length;
                    }

					if (roadPrefabs[finalIndex].connection == TopDownCell.ConnectionType.DeadEnd && roadPrefabs[finalIndex].AvailableAtArea(areaID, numberOfAreas))
					{
						break;
					}
				}
			}


			if (d)
				rot = 90f;
			else if (r)
				rot = 180f;
			else if (u)
				rot = 270f;
		}
		//Turns
		else if (count == 2)
		{
			TopDownCell.ConnectionType type = TopDownCell.ConnectionType.Corner;
			if ((l && r) || (u && d))
				type = TopDownCell.ConnectionType.Linear;

			if (obsoleteAreaData)
			{
				for (int k = 0; k < r_length; k++)
				{
					finalIndex++;
					if (finalIndex >= r_length)
					{
						finalIndex -= r_length;
					}

					if (roadPrefabs[finalIndex].connection == type && roadPrefabs[finalIndex].AvailableAtArea(areaID, numberOfAreas))
					{
						break;
					}
				}
			}

			if (type == TopDownCell.ConnectionType.Corner)
			{
				if (l)
				{
					if (d)
						rot = 90;
				}
				else if (r)
				{
					if (d)
						rot = 180;
					else
						rot = 270;
				}
			}
			else
			{
				if (u || d)
					rot = 90;
			}
		}
		//T Shape
		else if (count == 3)
		{
			if (obsoleteAreaData)
			{
				for (int k = 0; k < r_length; k++)
				{
					finalIndex++;
					if (finalIndex >= r_length)
					{
						finalIndex -= r_length;
					}

					if (roadPrefabs[finalIndex].connection == TopDownCell.ConnectionType.TShape && roadPrefabs[finalIndex].AvailableAtArea(areaID, numberOfAreas))
					{
						break;
					}
				}
			}

			// The T-shape in its default rotation is missing its up arm. The rotation is set from
			// the side that has no connection.
			if (!u)
				rot = 90;
			else if (!l)
				rot = 180;
			else if (!d)
				rot = 270;
		}
		//Cross
		if(count == 4)
        {
			if (obsoleteAreaData)
			{
				for (int k = 0; k < r_length; k++)
				{
					finalIndex++;
					if (finalIndex >= r_length)
					{
						finalIndex -= r_length;
					}

					if (roadPrefabs[finalIndex].connection == TopDownCell.ConnectionType.Cross && roadPrefabs[finalIndex].AvailableAtArea(areaID, numberOfAreas))
					{
						break;
					}
				}
			}
		}

		if (obsoleteAreaData)
		{
			// Road choices are kept in their own array, separate from prefabsUsed, and reused on
			// reloads.
			roadsPrefabsUsed[i][j] = finalIndex;
		}


		cell = InstantiateDecorator(roadPrefabs[finalIndex], j, i, areaID, roadParent.transform);
		// The rotation is around the cell's own forward axis, the z axis in this top-down 2D
		// layout.
		cell.transform.Rotate(cell.transform.forward, rot);


		//See if it is time to add a respawner and a car on the road
		if(UnityEngine.Random.value < respawnerProbability)
        {
			GameObject respawner = GameObjectUtils.Instantiate(troopRespawnerPrefab, true, cell.transform);
			respawner.transform.localPosition = Vector3.zero;
		}

		if(UnityEngine.Random.value < carsProbability && carsPrefabs.Length > 0)
        {
			DecorateWithCars(cell.gameObject, carsParent.transform);
        }
	}

    /// <summary>Creates a road for the black market level. These roads have their own prefabs</summary>
    /// <param name="j">The x position of the cell on the matrix</param>
    /// <param name="i">The y position of the cell on the matrix</param>
    /// <param name="areaID">The area from which to select the correct list of cells</param>
    /// <param name="buildingsParent">The parent for all the cells</param>
    /// <param name="roadParent">The road parent for all the cells</param>
    /// <param name="obsoleteAreaData">Is the data for this area obsolete? </param>
    /// <param name="cell">The newly created cell, it is given as an out parameter</param>
	protected void CreateBlackRoad(int j, int i, int areaID, GameObject buildingsParent, GameObject roadParent, bool obsoleteAreaData, out TopDownCell cell)
	{
		//Go through the neighbours to pick the correct prefab and rotate it to fit on the correct positions
		TopDownCell.CellType left = NodeTypeAt(j - 1, i);
		TopDownCell.CellType right = NodeTypeAt(j + 1, i);
		TopDownCell.CellType up = NodeTypeAt(j, i + 1);
		TopDownCell.CellType down = NodeTypeAt(j, i - 1);

		// Black ground counts only black wall neighbours as connections. None sides mirror the
		// opposite side, as they do for roads.
		bool l = left == TopDownCell.CellType.BlackGateWall;
		bool r = right == TopDownCell.CellType.BlackGateWall;
		bool u = up == TopDownCell.CellType.BlackGateWall;
		bool d = down == TopDownCell.CellType.BlackGateWall;

		if (left == TopDownCell.CellType.None)
		{
			l = r;
		}
		if (right == TopDownCell.CellType.None)
		{
			r = l;
		}

		if (up == TopDownCell.CellType.None)
		{
			u = d;
		}
		if (down == TopDownCell.CellType.None)
		{
			d = u;
		}


		TopDownCell.ConnectionEntry entries = TopDownCell.ConnectionEntry.None;

		int count = 0;
		if (l)
		{
			count++;
			entries |= TopDownCell.ConnectionEntry.Left;
		}
		if (r)
		{
			count++;
			entries |= TopDownCell.ConnectionEntry.Right;
		}
		if (u)
		{
			count++;
			entries |= TopDownCell.ConnectionEntry.Up;
		}
		if (d)
		{
			count++;
			entries |= TopDownCell.ConnectionEntry.Down;
		}


		//Sort of complementary to (same as the one on the previous function) as it only aplies when the data comes from the black market wall cells (which do not have individual prefabs for corners)
		if (!(l && r))
		{
			if (!(d && u))
			{
				entries = TopDownCell.ConnectionEntry.None;
			}
		}

		int r_length = blackGroundPrefabs.Length;

		//Obsolete data randomizes the cells for this level
		int finalIndex = obsoleteAreaData ? UnityEngine.Random.Range(0, r_length) : roadsPrefabsUsed[i][j];

		//General case
		if (obsoleteAreaData)
		{
			// The scan needs an exact match on the entries flags. If no prefab matches, it wraps
			// around to the random start index.
			for (int k = 0; k < r_length; k++)
			{
				finalIndex++;
				if (finalIndex >= r_length)
				{
					finalIndex -= r_length;
				}


				TopDownCell selectedCell = blackGroundPrefabs[finalIndex];
				if(selectedCell.entries == entries && selectedCell.AvailableAtArea(areaID, numberOfAreas))
                {
					//found
					break;
                }
			}
		}

		if (obsoleteAreaData)
		{
			roadsPrefabsUsed[i][j] = finalIndex;
		}


		cell = InstantiateDecorator(blackGroundPrefabs[finalIndex], j, i, areaID, roadParent.transform);

		if (!obsoleteAreaData)
		{
			cell.LoadDamage(GetDamageAtTile(j, i));
		}
	}

    /// <summary>Creates the cells for the black gate walls, selecting the correct prefab based on the black gate types of the cells around it.</summary>
    /// <param name="j">The x position of the cell on the matrix</param>
    /// <param name="i">The y position of the cell on the matrix</param>
    /// <param name="areaID">The area from which to select the correct list of cells</param>
    /// <param name="buildingsParent">The parent for all the cells</param>
    /// <param name="roadParent">The road parent for all the cells</param>
    /// <param name="obsoleteAreaData">Is the data for this area obsolete? </param>
    /// <param name="cell">The newly created cell, it is given as an out parameter</param>
	protected void CreateBlackGateWall(int j, int i, int areaID, GameObject buildingsParent, GameObject roadParent, bool obsoleteAreaData, out TopDownCell cell)
	{
		//Go through the neighbours to pick the correct prefab and rotate it to fit on the correct positions
		CityStructureCreator.NodeInfo left = NodeAt(j - 1, i);
		// NodeAt clamps to the map edge, so an off-map neighbour reads as this cell or the nearest
		// edge cell instead of None.
		CityStructureCreator.NodeInfo right = NodeAt(j + 1, i);
		CityStructureCreator.NodeInfo down = NodeAt(j, i - 1);
		CityStructureCreator.NodeInfo up = NodeAt(j, i + 1);

		bool l = left.type == TopDownCell.CellType.BlackGateWall || left.type == TopDownCell.CellType.BlackGateRoad;
		bool r = right.type == TopDownCell.CellType.BlackGateWall || right.type == TopDownCell.CellType.BlackGateRoad;
		bool d = down.type == TopDownCell.CellType.BlackGateWall || down.type == TopDownCell.CellType.BlackGateRoad;
		bool u = up.type == TopDownCell.CellType.BlackGateWall || up.type == TopDownCell.CellType.BlackGateRoad;

		TopDownCell.ConnectionEntry entries = TopDownCell.ConnectionEntry.None;
		TopDownCell.CellType typeCopy = TopDownCell.CellType.BlackGateWall;

		int count = 0;
		if (l)
		{
			count++;
			entries |= TopDownCell.ConnectionEntry.Left;
		}
		if (r)
		{
			count++;
			entries |= TopDownCell.ConnectionEntry.Right;
		}
		if (u)
		{
			count++;
			entries |= TopDownCell.ConnectionEntry.Up;
		}
		if (d)
		{
			count++;
			entries |= TopDownCell.ConnectionEntry.Down;
		}


		if (count == 0)
		{
			//No info, use the building creation strategy
			CreateIndividualTile(j, i, areaID, TopDownCell.CellType.Building, buildingsParent, obsoleteAreaData, out cell);
			return;
		}


		int r_length = blackWallsPrefabs.Length;

		//Obsolete data randomizes the cells for this level
		int finalIndex = obsoleteAreaData ? UnityEngine.Random.Range(0, r_length) : prefabsUsed[i][j];

		//Endings or gate prefabs
		if (count == 1)
		{
			//Black gates, horizontal or vertical
			if (l || r)
			{
				// A wall with one neighbour is treated as a full horizontal or vertical gate. If
				// both axes were set, the vertical one would win.
				entries = TopDownCell.ConnectionEntry.Left | TopDownCell.ConnectionEntry.Right;
			}

			if (u || d)
			{
				entries = TopDownCell.ConnectionEntry.Up | TopDownCell.ConnectionEntry.Down;
			}


			// A wall next to black ground becomes a turret variant, which blackWallsPrefabs also
			// holds.
			if (left.type == TopDownCell.CellType.BlackGateRoad || right.type == TopDownCell.CellType.BlackGateRoad || down.type == TopDownCell.CellType.BlackGateRoad || up.type == TopDownCell.CellType.BlackGateRoad)
			{
				typeCopy = TopDownCell.CellType.BlackGateTurret;
			}

			if (obsoleteAreaData)
			{
				for (int k = 0; k < r_length; k++)
				{
					finalIndex++;
					if (finalIndex >= r_length)
					{
						finalIndex -= r_length;
					}


					TopDownCell selectedCell = blackWallsPrefabs[finalIndex];
					if (selectedCell.connection == TopDownCell.ConnectionType.DeadEnd && selectedCell.entries == entries && selectedCell.type == typeCopy && selectedCell.AvailableAtArea(areaID, numberOfAreas))
					{
						break;
					}
				}
			}
		}


		//Turns and gates
		if (count == 2)
		{
			TopDownCell.ConnectionType type = TopDownCell.ConnectionType.Corner;
			if ((l && r) || (d && u))
			{
				type = TopDownCell.ConnectionType.Linear;

				if (left.type == TopDownCell.CellType.BlackGateRoad || right.type == TopDownCell.CellType.BlackGateRoad || down.type == TopDownCell.CellType.BlackGateRoad || up.type == TopDownCell.CellType.BlackGateRoad)
				{
					typeCopy = TopDownCell.CellType.BlackGateTurret;
				}
			}
			else if ((l && d && left.type != down.type) || (l && u && left.type != up.type) || (r && d && right.type != down.type) || (r && u && right.type != up.type))
			{
				//Crosspoint
				typeCopy = TopDownCell.CellType.BlackGateTurret;
			}

			if (obsoleteAreaData)
			{
				for (int k = 0; k < r_length; k++)
				{
					finalIndex++;
					if (finalIndex >= r_length)
					{
						finalIndex -= r_length;
					}

					TopDownCell selectedCell = blackWallsPrefabs[finalIndex];
					if (selectedCell.connection == type && selectedCell.entries == entries && selectedCell.type == typeCopy && selectedCell.AvailableAtArea(areaID, numberOfAreas))
					{
						break;
					}
				}
			}
		}


		//T Shape
		if (count == 3)
		{
			if (obsoleteAreaData)
			{
				for (int k = 0; k < r_length; k++)
				{
					finalIndex++;
					if (finalIndex >= r_length)
					{
						finalIndex -= r_length;
					}

					TopDownCell selectedCell = blackWallsPrefabs[finalIndex];
					if (selectedCell.connection == TopDownCell.ConnectionType.TShape && selectedCell.entries == entries && selectedCell.type == typeCopy && selectedCell.AvailableAtArea(areaID, numberOfAreas))
					{
						break;
					}
				}
			}
		}

		//four walls around
		if (count == 4)
		{
			if (obsoleteAreaData)
			{
				for (int k = 0; k < r_length; k++)
				{
					finalIndex++;
					if (finalIndex >= r_length)
					{
						finalIndex -= r_length;
					}


					TopDownCell selectedCell = blackWallsPrefabs[finalIndex];
					if (selectedCell.connection == TopDownCell.ConnectionType.Cross && selectedCell.entries == entries && selectedCell.type == typeCopy && selectedCell.AvailableAtArea(areaID, numberOfAreas))
					{
						break;
					}
				}
			}
		}

		if (obsoleteAreaData)
		{
			prefabsUsed[i][j] = finalIndex;
		}

		cell = InstantiateDecorator(blackWallsPrefabs[finalIndex], j, i, areaID, roadParent.transform);
		if (!obsoleteAreaData)
        {
			cell.LoadDamage(GetDamageAtTile(j, i));
        }
	}

	/// <summary>Gets the structure node value from the x and y of the cell matrix</summary>
	/// <param name="x">The horizontal coordinate</param>
	/// <param name="y">The vertical coordinate</param>
	/// <returns>The node reference at the given coordinates</returns>
	protected CityStructureCreator.NodeInfo NodeAt(int x, int y)
	{
		// The coordinates are clamped, so this never goes out of range. Callers that look at
		// neighbours get the edge cell back instead of an empty one.
		x = Mathf.Clamp(x, 0, width - 1);
		y = Mathf.Clamp(y, 0, height - 1);

		return map[x + y * width];
	}

	/// <summary>Gets the structure node type from the x and y</summary>
	/// <param name="x">The horizontal coordinate</param>
	/// <param name="y">The vertical coordinate</param>
	/// <returns>The node type reference at the given coordinates</returns>
	public TopDownCell.CellType NodeTypeAt(int x, int y)
	{
		if (x < 0 || x >= width || y < 0 || y >= height)
			return TopDownCell.CellType.None;

		return map[x + y * width].type;
	}

	/// <summary>Gets the structure node mission type from the x and y </summary>
	/// <param name="x">The horizontal coordinate</param>
	/// <param name="y">The vertical coordinate</param>
	/// <returns>The node type reference at the given coordinates</returns>
	public Mission.MissionType MissionTypeAt(int x, int y)
	{
		// Outside the map the answer is Missions, not an empty value.
		if (x < 0 || x >= width || y < 0 || y >= height)
			return MissionTypeUtils.All;

		return map[x + y * width].missionType;
	}

    /// <summary>A helper function that creates a new game cell based on the data contained on the prefab and the x and y coordinates and area. </summary>
    /// <param name="prefab">The prefab from which to create the cell (data from which to create it)</param>
    /// <param name="x">Horizontal position for the prefab on the matrix</param>
    /// <param name="y">Vertical position for the prefab on the matrix</param>
    /// <param name="areaID">The area to which this cell belongs (spatially falls)</param>
    /// <param name="parent">A parent for the cell</param>
    /// <param name="updateCells">Sets if the update event for this cell must be called during creation. In some parts of the flux this must not happen, to prevent desired updates</param>
    /// <returns>The generated cell</returns>
	protected TopDownCell InstantiateDecorator(TopDownCell prefab, int x, int y, int areaID, Transform parent, bool updateCells = true)
	{
		if (prefab == null)
			return null;

		GameObject go = GameObjectUtils.Instantiate(prefab.gameObject, true, parent);
		// The position is set after instantiation in local-to-world terms, with no parent offset.
		// It agrees with the level bounds only while the parents stay at the decorator's origin.
		go.transform.position = PositionForCell(x, y);

		TopDownCell cell = null;
		if (go != null)
		{
			cell = go.GetComponent<TopDownCell>();
			if (cell != null)
			{
				// ConfigureCell can return a different cell, and that returned cell is the one
				// passed to listeners and callers.
				cell = cell.ConfigureCell(x, y, areaID, numberOfAreas, this);
				if (updateCells && creationListeners != null)
				{
					creationListeners(cell, x, y);
				}
			}
		}

		return cell;
	}

    /// <summary>Returns the position of a given cell based on the matrix coordinates and the y position of the current prefab.</summary>
    /// <param name="x">The horizontal position of the cell</param>
    /// <param name="y">The vertical position of the cell</param>
    /// <returns>The final position of the cell</returns>
	public Vector3 PositionForCell(int x, int y)
	{
		// Cell (x, y) has its corner at x * width and y * height of a cell, with z always 0. For
		// example, with cells of 1.28 by 1.28, cell (3, 2) sits at (3.84, 2.56, 0).
		return new Vector3(x * cellSize.x, y * cellSize.y, 0);
	}


    /// <summary>Sorts the prefab list to separate them on different lists, each corresponding to a different type of cell prefab</summary>
	public void UpdateCellPrefabs()
	{
		List<TopDownCell> buildingsTmp = new List<TopDownCell>();
		List<TopDownCell> roadsTmp = new List<TopDownCell>();
		List<TopDownCell> cannonsTmp = new List<TopDownCell>();
		List<TopDownCell> rewardsTmp = new List<TopDownCell>();
		List<TopDownCell> parksTmp = new List<TopDownCell>();
		List<TopDownCell> resourcesTmp = new List<TopDownCell>();
		List<TopDownCell> missionsTmp = new List<TopDownCell>();
		List<TopDownCell> blackRoadsTmp = new List<TopDownCell>();
		List<TopDownCell> blackWallsTmp = new List<TopDownCell>();

		for (int i = 0; i < cellsPrefabs.Length; i++)
		{
			TopDownCell p = cellsPrefabs[i];
			switch (p.type)
			{
				case TopDownCell.CellType.Building:
					buildingsTmp.Add(p);
					break;
				case TopDownCell.CellType.Road:
					roadsTmp.Add(p);
					break;
				case TopDownCell.CellType.OrbitalCannon:
					cannonsTmp.Add(p);
					break;
				case TopDownCell.CellType.RewardBuilding:
					rewardsTmp.Add(p);
					break;
				case TopDownCell.CellType.OpenArea:
					parksTmp.Add(p);
					break;
				case TopDownCell.CellType.Store:
					resourcesTmp.Add(p);
					break;
				case TopDownCell.CellType.Mission:
					missionsTmp.Add(p);
					break;
				case TopDownCell.CellType.BlackGateRoad:
					blackRoadsTmp.Add(p);
					break;
				case TopDownCell.CellType.BlackGateWall:
				case TopDownCell.CellType.BlackGateTurret:
					// Turrets share the wall list, so wall searches tell the two apart by the type
					// field.
					blackWallsTmp.Add(p);
					break;
				default:
					break;
			}
		}

		//Check if there are prefabs for every category
		if(buildingsTmp.Count == 0 || roadsTmp.Count == 0 || cannonsTmp.Count == 0 || parksTmp.Count == 0 || resourcesTmp.Count == 0 || missionsTmp.Count == 0 || rewardsTmp.Count == 0)
        {
			Debug.LogError("There were no prefabs for some categories");
        }
		missionsPrefabs = missionsTmp.ToArray();
		resourcesPrefabs =  resourcesTmp.ToArray();
		parkPrefabs =  parksTmp.ToArray();
		cannonsPrefabs = cannonsTmp.ToArray();
		rewardsPrefabs = rewardsTmp.ToArray();
		buildingsPrefabs = buildingsTmp.ToArray();
		roadPrefabs = roadsTmp.ToArray();
		blackGroundPrefabs = blackRoadsTmp.ToArray();
		blackWallsPrefabs = blackWallsTmp.ToArray();
	}

    /// <summary>Creates the colliders for the cities, according to the edges of the map. </summary>
	public void CreateLimitColliders()
    {
		if (collidersObject != null)
		{
			Collider2D[] colliders = collidersObject.GetComponents<Collider2D>();
			for (int i = 0; i < colliders.Length; i++)
			{
				// Old colliders are removed with Destroy, so they remain until the end of the
				// frame, alongside the four new ones added below.
				Destroy(colliders[i]);
			}

			Vector3 p = collidersObject.transform.position;
			p.z = collidersDepth;
			collidersObject.transform.position = p;
		}
		else
		{
			collidersObject = new GameObject("Level colliders");
			Vector3 p = collidersObject.transform.position;
			p.z = collidersDepth;
			collidersObject.transform.position = p;
			collidersObject.isStatic = true;
		}

		//Set layer
		collidersObject.layer = LayerMaskExtensions.GetIndexOfLowestTrueBit(levelCollidersLayer.value);

		//create four sides for the colliders
		Vector3 max = levelBounds.max;
		Vector3 min = levelBounds.min;
		Vector3 topmin = min; topmin.y = levelBounds.max.y;
		Vector3 rightmin = min; rightmin.x = levelBounds.max.x;

		// Offsets are the midpoints of each strip, scaled by 0.5 minus the small offset, so each
		// wall moves slightly toward the origin. Each strip is 5 units thick past the border.
		float f = 0.5f - collidersOffset;
		BoxCollider2D smallCollider = collidersObject.AddComponent<BoxCollider2D>();
		smallCollider.offset = (min - Vector3.right * 5 + topmin) * f; ;		//The f is used to fix issues with left colliders rendering pixels into the level
		smallCollider.size = topmin - min + Vector3.right * 5 + Vector3.up * 5;

		smallCollider = collidersObject.AddComponent<BoxCollider2D>();
		smallCollider.offset = (topmin + max + Vector3.up * 5) * f;
		smallCollider.size = max + Vector3.up * 5 - topmin + Vector3.right * 5;

		smallCollider = collidersObject.AddComponent<BoxCollider2D>();
		smallCollider.offset = (rightmin + max + Vector3.right * 5) * f;
		smallCollider.size = max + Vector3.right * 5 - rightmin + Vector3.up * 5;

		smallCollider = collidersObject.AddComponent<BoxCollider2D>();
		smallCollider.offset = (min - Vector3.up * 5 + rightmin) * f;
		smallCollider.size = rightmin - min + Vector3.up * 5 + Vector3.right * 5;
	}



    /// <summary>Puts cars on the given cell object, at a given parent (used to organize the created cars). </summary>
	protected void DecorateWithCars(GameObject cellObject, Transform parent)
    {
		Renderer r = cellObject.GetComponentInChildren<Renderer>();
		if (r != null)
		{
			Vector3 min = r.bounds.min;
			Vector3 max = r.bounds.max;

			// The upper bound of the integer Range is exclusive, so each car-decorated road gets
			// between 1 and maxCarsPerRoad cars.
			int count = UnityEngine.Random.Range(1, maxCarsPerRoad + 1);
			for (int i = 0; i < count; i++)
			{
				//Select cars and create them
				int iCar = UnityEngine.Random.Range(0, carsPrefabs.Length);
				GameObject car = GameObjectUtils.Instantiate(carsPrefabs[iCar], true, parent);
				
				// The car is disabled while it is moved, so any enable logic runs at the final
				// position and not at the prefab's origin.
				car.SetActive(false);
				car.transform.position = new Vector3(UnityEngine.Random.Range(min.x, max.x), UnityEngine.Random.Range(min.y, max.y), 0);
				car.SetActive(true);

				//Set random colors for the cars
				SpriteRenderer spR = car.GetComponentInChildren<SpriteRenderer>();
				if (spR != null)
				{
					spR.color = carsColorGradient.Evaluate(UnityEngine.Random.value);
				}
			}
		}
	}

    /// <summary>Gets the position for a given grid coordinate x and y</summary>
	public Vector3 MapPositionForCellAt(int x, int y)
    {
		// Unlike PositionForCell, this is relative to levelBounds.min, so the two agree only when
		// the bounds start at the origin.
		return levelBounds.min + new Vector3(x * cellSize.x, y * cellSize.y, 0);
    }

    /// <summary>The size of a single cell, shared by all decorators</summary>
    public static Vector2 cellSize
    {
        get { return mCellSize; }
        protected set
        {
			mCellSize = value;
        }
    }

    /// <summary>Erases all the data associated with the cells. Currently it does nothing.</summary>
	public static void ResetData()
    {
    }

    /// <summary>Sets the amount of hits to the buildings prefabs. On a future level generation they will start with this percentage of damage. </summary>
	public static void TotalDamageForCell(TopDownCell cell, int amount)
    {
        if (cell == null)
        {
			return;
		}

		int c = cell.x, r = cell.y;
		// Damage is stored only if the session arrays already hold this cell. Before the first
		// decoration, or outside the map, it is dropped without notice.
		if (damagedBuildingsHealthLost.Length > r)
        {
			int[] row = damagedBuildingsHealthLost[r];
			if(row.Length > c)
            {
				row[c] = amount;
            }
        }
    }

    /// <summary>Gets the damage percentage for a building that will later on be instanciated</summary>
	public static int GetDamageAtTile(int x, int y)
    {
		// An unknown tile reports 0 damage instead of failing.
		if (damagedBuildingsHealthLost.Length <= y)
			return 0;

		int[] row = damagedBuildingsHealthLost[y];

		if (row.Length <= x)
			return 0;

		return row[x];
	}
}

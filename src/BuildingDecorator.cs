using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using GARNOVO;

/// <summary> This class takes care of filling a given structure with a set of buildings that are consistent to that structure.
/// This is the parent class for the decorators, in this class you can find generic methods that will be inherited by the extensions
/// </summary>
public class BuildingDecorator : MonoBehaviour
{

    #region PUBLIC FIELDS

    /// <summary>
    /// The Structure decorator that will contain the generated floors for this 
    /// </summary>
    public BuildingStructureCreator structureCreator;

    /// <summary> Set this cell so the decorator can find a proper match for other prefabs (for example the ground pieces) to match the size of the cell
    /// </summary>
    public BuildingCell referenceCell;

    /// <summary>
    /// The prefabs of the cells we want to include in this building
    /// </summary>
    public BuildingCell[] cellsPrefabs = new BuildingCell[0];
    /// <summary>
    /// The prefabs of the elevators we want to include in this building
    /// </summary>
    public Elevator[] elevatorPrefabs = new Elevator[0];
    //BUILDING STATS
    /// <summary>
    /// If false, they will only stop at floors connected, if set to true, they will be able to stop at every other floor
    /// </summary>
    [Tooltip("If false, they will only stop at floors connected, if set to true, they will be able to stop at every other floor")]
    [SerializeField]
    protected bool allowElevatorsStoppingAtEveryFloor = false;
    [Tooltip("Should the exteriors be considered as different parts?")]
    [SerializeField]
    protected bool useExteriors = true;
    /// <summary>
    /// How likely it is to find props in each cell
    /// </summary>
    [Range(0, 1)]
    public float propsRatio = 0.5f;
    /// <summary>
    /// How many floors need to be created for the whole structure
    /// </summary>
    [HideInInspector]
    public int numberOfFloors;
    /// <summary>
    /// How many cells per floors need to be created for the whole structure
    /// </summary>
    [HideInInspector]
    public int cellsPerFloor;

    public SpriteRenderer darkenOverlayMask;
    #endregion

    #region DECORATION EVENTS

    public delegate void StructureDecoratorEvent();
    /// <summary>
    /// All of the listeners for the structure decoration
    /// </summary>
    public StructureDecoratorEvent endListeners;
    #endregion

    #region INTERNAL TYPES
    /// <summary>
    /// Custom structure that allows us to lock some cells beforehand while generating the structure
    /// </summary>
    [Serializable]
    public struct ReservedCellInfo
    {
        public int floor;
        public int cellIndex;
        [HideInInspector]
        public int effectiveFloor;
        [HideInInspector]
        public int effectiveCellIndex;
        public BuildingCell.CellType type;
        public BuildingCell cell;
    }

    #endregion

    #region PROPERTIES

    /// <summary>
    /// Array with the cells created after the decoration process is done
    /// </summary>
    public BuildingCell[] cells
    {
        get
        {
            return mCells;
        }
        protected set
        {
            mCells = value;
        }
    }

    /// <summary>
    /// Value from 0 to 1 that returns how much progress we have in the decoration process. 1 means completed
    /// </summary>
    public float progress { get; protected set; }

    #endregion

    #region PROTECTED FIELDS

    protected delegate BuildingCell CellConstructor(BuildingCell currentCell, BuildingCell.Placement placement, Directions connections, int floor, int cell);
    /// <summary>
    /// Tells us how far away do we want to place two (or more) cells inside a structure
    /// </summary>
    protected Vector2 cellSize = Vector2.zero;
    /// <summary>
    /// Prefabs of all of the background cells we can take randomly from 
    /// </summary>
    private BuildingCell[] backgroundPrefabs = new BuildingCell[0];
    /// <summary>
    /// Prefabs of all of the ground cells we can take randomly from 
    /// </summary>
    private BuildingCell[] groundPrefabs = new BuildingCell[0];
    /// <summary>
    /// Prefabs of all of the hoistway cells we can take randomly from 
    /// </summary>
    private BuildingCell[] hoistwayPrefabs = new BuildingCell[0];
    /// <summary>
    /// Prefabs of all of the wall cells we can take randomly from 
    /// </summary>
    private BuildingCell[] wallsPrefabs = new BuildingCell[0];
    /// <summary>
    /// Information about all of the elevators that the decorator layout has
    /// </summary>
    protected BuildingStructureCreator.ElevatorPlacement[] elevators = new BuildingStructureCreator.ElevatorPlacement[0];
    /// <summary>
    /// Connections map to see what are the adyancent connections of each cell inside this building
    /// </summary>
    protected Directions[][] map = new Directions[0][];
    /// <summary>
    /// All the decorated cells generated, includes only interiors (cannot be used to reference the different cell configurations)
    /// </summary>
    protected BuildingCell[] mCells = new BuildingCell[0];
    /// <summary>
    /// All the ground cells created
    /// </summary>
    protected BuildingCell[] groundCells = new BuildingCell[0];

    [SerializeField]
    public ReservedCellInfo[] reservedCells = new ReservedCellInfo[0];
    protected List<ReservedCellInfo> reservedCellsList = new List<ReservedCellInfo>();
    protected List<ReservedCellInfo> additionalReservedCellsList = new List<ReservedCellInfo>();

    /// <summary>
    /// When to update the structure decoration
    /// </summary>
    protected float nextUpdateTime = 0f;
    /// <summary>
    /// When strings generate cells, then when we need to iterate, do it each X seconds (from a frame to the other for example)
    /// </summary>
    protected float updateInterval = 0.033333335f;

    #endregion




    #region UNITY LIFETIME METHODS

    void Awake()
    {
        if (structureCreator != null)
        {
            structureCreator.endListeners += DecorateBuilding;
        }
    }

    void OnDestroy()
    {
        if (structureCreator != null)
        {
            structureCreator.endListeners -= DecorateBuilding;
        }
    }

    #endregion

    #region METHODS

    /// <summary>
    /// Cleans the big pools of objects that were generated
    /// </summary>
    public virtual void CleanResources()
    {
        cells = null;
        groundCells = null;
    }

    /// <summary>
    /// Generic start function when the decorator is ready to start decorating the place
    /// </summary>
    public void DecorateBuilding()
    {
        if (structureCreator == null)
        {
            return;
        }

        // Unparenting each child before Destroy is what lets this loop end, because Destroy only
        // takes effect at the end of the frame and the child count would otherwise never drop.
        while (transform.childCount > 0)
        {
            Transform child = transform.GetChild(0);
            if (child != null && child.gameObject != null)
            {
                child.SetParent(null);
                Destroy(child.gameObject);
            }
        }

        //Now everything is generated and we just need to decorate it
        UpdateCellPrefabs();

        // The reference cell's prefab size sets the spacing of the whole grid, so every placed
        // piece is positioned in multiples of this size.
        cellSize = GameObjectUtils.SizeOfPrefab(referenceCell.gameObject, true);
        numberOfFloors = structureCreator.numberOfFloors;
        cellsPerFloor = structureCreator.cellsPerFloor;

        cells = new BuildingCell[numberOfFloors * cellsPerFloor];
        groundCells = new BuildingCell[numberOfFloors * cellsPerFloor];
        map = structureCreator.map;
        elevators = structureCreator.elevators;

        // Negative indices count from the far end: a cellIndex of -1 with 8 cells per floor
        // resolves to cell 7, and a floor of -2 with 10 floors resolves to floor 8.
        for (int i = 0; i < reservedCells.Length; i++)
        {
            ReservedCellInfo reservedCell = reservedCells[i];
            int cell = reservedCell.cellIndex;
            int floor = reservedCell.floor;

            if (cell < 0)
            {
                reservedCells[i].effectiveCellIndex = cellsPerFloor + cell;
            }
            else
            {
                reservedCells[i].effectiveCellIndex = cell;
            }
            if (floor < 0)
            {
                reservedCells[i].effectiveFloor = numberOfFloors + floor;
            }
            else
            {
                reservedCells[i].effectiveFloor = floor;
            }
        }
        // Locks added through LockCell are merged in only here and then cleared, so they apply to
        // this one decoration run and must be added before it starts.
        reservedCellsList = new List<ReservedCellInfo>(reservedCells);
        reservedCellsList.AddRange(additionalReservedCellsList);
        additionalReservedCellsList.Clear();

        //Execute the different passes gradually 
        StartCoroutine(InternalDecorate());
    }

    private IEnumerator InternalDecorate()
    {
        nextUpdateTime = Time.realtimeSinceStartup + updateInterval;

        // Pass order matters: hoistways are placed after backgrounds, walls are never written into
        // the cells array, and grounds go into their own array, so the interior cells array ends
        // up holding the last background or hoistway placed at each index.
        yield return StartCoroutine(PerformPass(BackgroundCellConstructor, BuildingCell.CellType.Background, map));
        progress = 0.25f;
        yield return StartCoroutine(PerformPass(HoistwayCellConstructor, BuildingCell.CellType.Elevator, map));
        progress = 0.35f;
        yield return StartCoroutine(PerformPass(WallsCellConstructor, BuildingCell.CellType.Wall, map, false));
        progress = 0.6f;
        yield return StartCoroutine(PerformPass(GroundsCellConstructor, BuildingCell.CellType.Ground, map));
        progress = 0.85f;
        // The elevator pass runs last because it wires doors and switches found on the cells that
        // the earlier passes stored.
        yield return StartCoroutine(ElevatorsConstructor(map));


        
        if (darkenOverlayMask != null)
        {
            darkenOverlayMask.transform.localScale = Vector3.one;
            Bounds maskBounds = darkenOverlayMask.bounds;
            // The mask covers every cell except two columns and every floor except one; with 10
            // cells and 6 floors that is 8 cell widths by 5 cell heights.
            Vector3 maskSizeWorld = new Vector3(cellSize.x * (cellsPerFloor - 2), cellSize.y * (numberOfFloors - 1), 1);

            // The scale is reset to one just before the bounds are read, so dividing the target
            // size by these bounds gives the scale factor straight from the sprite's unscaled
            // size.
            maskBounds.size = new Vector3(maskSizeWorld.x / maskBounds.size.x, maskSizeWorld.y / maskBounds.size.y, 1);
            darkenOverlayMask.transform.localScale = maskBounds.size;

            darkenOverlayMask.gameObject.SetActive(true);
            Sprite sprite = darkenOverlayMask.sprite;
            Vector3 positionAdjust = transform.position;
            float z = darkenOverlayMask.transform.position.z;
            if (sprite != null)
            {
                Vector3 maskCenter = sprite.rect.center;
                Vector3 maskSize = sprite.rect.size;
                Vector3 percentages = new Vector3(maskCenter.x / maskSize.x, maskCenter.y / maskSize.y, 1);


                // The sprite rect center divided by its size is a ratio in each axis, which is
                // applied to the world size of the mask to shift it from the decorator origin.
                positionAdjust += Vector3.Scale(percentages, maskSizeWorld);
            }
            positionAdjust.z = z;
            darkenOverlayMask.transform.position = positionAdjust;

        }

        // Waiting one frame lets the pieces from the last pass settle before the listeners run;
        // progress only reaches 1 after they have returned.
        yield return null;

        //Execute the post-execution events
        if (endListeners != null)
        {
            endListeners();
        }
        progress = 1f;
    }

    protected virtual IEnumerator PerformPass(CellConstructor constructor, BuildingCell.CellType cellType, Directions[][] map, bool updateCells = true)
    {
        GameObject parent = new GameObject();
        parent.transform.SetParent(transform);
        parent.transform.position = Vector3.zero;

        // The first constructor call uses the map entry at 0,0 with an Exterior placement only to
        // seed "cell"; its result is passed as currentCell on the next call and is otherwise
        // replaced.
        Directions connections = map[0][0];
        BuildingCell.Placement floorPlacement = BuildingCell.Placement.None;
        var cellPlacement = BuildingCell.Placement.Exterior | floorPlacement;

        BuildingCell cell = constructor(null, cellPlacement, connections, 0, 0);

        for (int floor = 0; floor < numberOfFloors; floor++)
        {
            Directions[] currentFloorMap = map[floor];
            if (floor == numberOfFloors - 1)
            {
                floorPlacement = BuildingCell.Placement.Roof;
            }
            else
            {
                floorPlacement = BuildingCell.Placement.None;
            }

            for (int cellIndex = 0; cellIndex < cellsPerFloor; cellIndex++)
            {
                connections = currentFloorMap[cellIndex];

                if (useExteriors)
                {
                    if (cellIndex == 0 || cellIndex == cellsPerFloor - 1)
                    {
                        cellPlacement = BuildingCell.Placement.Exterior;
                    }
                    else
                    {
                        cellPlacement = BuildingCell.Placement.Interior;
                    }
                }
                else
                {
                    cellPlacement = BuildingCell.Placement.Interior;
                }

                cellPlacement |= floorPlacement;

                //Find the cell information in the reserved list
                int reservedCellIndex = 0;
                for (; reservedCellIndex < reservedCellsList.Count; reservedCellIndex++)
                {
                    ReservedCellInfo reservedCell = reservedCellsList[reservedCellIndex];
                    // A reserved cell is matched by type as well as position, so one grid slot can
                    // hold a lock for each pass. It is removed once used, so it applies a single
                    // time.
                    if (reservedCell.type == cellType && reservedCell.effectiveFloor == floor && reservedCell.effectiveCellIndex == cellIndex)
                    {
                        cell = reservedCell.cell;
                        reservedCellsList.RemoveAt(reservedCellIndex);
                        // The decrement is undone by the break, which leaves the index below
                        // Count; that is what tells the check below that a reserved cell was
                        // found.
                        reservedCellIndex--;
                        break;
                    }
                }
                if (reservedCellIndex >= reservedCellsList.Count)
                {
                    //Find the current cell
                    cell = constructor(cell, cellPlacement, connections, floor, cellIndex);
                }

                //If we found a valid cell, instantiate it
                if (cell != null)
                {
                    InstantiateDecorator(cell.gameObject, floor, cellIndex, parent.transform, updateCells);
                }
            }

            //Update if enough time has happened and we are allowed still
            if (Time.realtimeSinceStartup > nextUpdateTime)
            {
                nextUpdateTime = Time.realtimeSinceStartup + updateInterval;
                yield return null;
            }
        }

        parent.transform.localPosition = Vector3.zero;
        yield return null;
    }

    /// <summary>
    /// Instantiates a cell prefab at the right position and scale, it will also update the internal cells information
    /// </summary>
    /// <param name="prefab">The prefab we need to instantiate. Needs to have a Cell component</param>
    /// <param name="floor">The floor index of the cell</param>
    /// <param name="cellIndex">The index of the cell horizontally</param>
    /// <param name="parent">If needed, specify a specific parent for the cell</param>
    /// <returns></returns>
    protected GameObject InstantiateDecorator(GameObject prefab, int floor, int cellIndex, Transform parent, bool updateCells = true)
    {
        if (prefab == null)
        {
            return null;
        }

        BuildingCell prefabCell = prefab.GetComponent<BuildingCell>();
        GameObject building = GameObjectUtils.Instantiate(prefab, true, parent);
        // Positions use the estimated grid, where cells 0 and 1 share the same x. See
        // PositionForCellEstimated.
        building.transform.position = PositionForCellEstimated(floor, cellIndex);


        if (building != null)
        {
            BuildingCell buildingCell = building.GetComponent<BuildingCell>();

            if (buildingCell != null)
            {
                // Type, placement and connections are copied from the prefab's component onto the
                // new instance, in case the instantiation helper does not keep them.
                buildingCell.connections = prefabCell.connections;
                buildingCell.type = prefabCell.type;
                buildingCell.placement = prefabCell.placement;

                //First view if we can get the connections to be right
                buildingCell.ConfigureCell(floor, cellIndex, propsRatio);
                Directions cellConnections = CellDirectionsFromCell(floor, cellIndex, 0, 0);
                Directions cellPossibleUpConnections = CellDirectionsFromCell(floor, cellIndex, -1, 0);
                bool cellIsInsideLowerHoistway = IsInsideAHoistway(floor - 1, cellIndex);

                // The offset of -1 reads the floor below. Without an Up link on that floor, this
                // cell's Down is cleared; with one, and no hoistway below, Up is added to this
                // cell.
                if (!DirectionUtilities.Contains(cellPossibleUpConnections, Directions.Up))
                {
                    cellConnections &= ~Directions.Down;
                }
                else if (!cellIsInsideLowerHoistway)
                {
                    cellConnections |= Directions.Up;
                }
                buildingCell.SetConnections(this, cellConnections);

                if (updateCells)
                {
                    if (buildingCell.type != BuildingCell.CellType.Ground)
                    {
                        // Both arrays use the index floor * cellsPerFloor + cellIndex; with 8
                        // cells per floor, floor 2 and cell 3 land at index 19.
                        cells[floor * cellsPerFloor + cellIndex] = buildingCell;
                    }
                    else
                    {
                        groundCells[floor * cellsPerFloor + cellIndex] = buildingCell;
                    }
                }
            }
        }
        return building;
    }

    /// <summary>
    /// When just resolving cells and they don't exist, we need to compute an estimated place depending on the relative position of the cell
    /// </summary>
    protected Vector3 PositionForCellEstimated(int floor, int cell)
    {
        // Cell 0 and cell 1 both map to column 0, and every later cell moves one column left, so
        // the exterior column at index 0 overlaps the first interior column.
        if (cell > 0)
        {
            cell -= 1;
        }
        return new Vector3(cell * cellSize.x, floor * cellSize.y, 0);
    }

    /// <summary>
    /// Returns whether a cell at a given floor and index is in the hoistway
    /// </summary>
    /// <param name="floor"></param>
    /// <param name="cell"></param>
    /// <returns></returns>
    public bool IsInsideAHoistway(int floor, int cell)
    {
        // Cell 0 and any position outside the grid are never counted as hoistway, whatever the
        // value of useExteriors.
        if (floor < 0 || cell <= 0 || cell >= cellsPerFloor || floor >= numberOfFloors)
        {
            return false;
        }
        if (useExteriors)
        {
            if (cell == 0 || cell == cellsPerFloor - 1)
            {
                return false;
            }
        }
        for (int i = 0; i < elevators.Length; i++)
        {
            BuildingStructureCreator.ElevatorPlacement elevatorPlacement = elevators[i];

            if (elevatorPlacement.cell != cell)
            {
                continue;
            }

            int elevatorFloor = elevatorPlacement.floor;
            // An elevator spans the range from its starting floor up to, but not including, floor
            // + connectedFloors; a start of 2 with 3 connected floors covers floors 2, 3 and 4.
            if (elevatorFloor <= floor && floor < elevatorFloor + elevatorPlacement.connectedFloors)
            {
                return true;
            }
        }
        return false;
    }

    public void UpdateCellPrefabs()
    {
        List<BuildingCell> background = new List<BuildingCell>();
        List<BuildingCell> hoistway = new List<BuildingCell>();
        List<BuildingCell> ground = new List<BuildingCell>();
        List<BuildingCell> walls = new List<BuildingCell>();

        for (int i = 0; i < cellsPrefabs.Length; i++)
        {
            BuildingCell prefab = cellsPrefabs[i];
            if (prefab == null)
            {
                continue;
            }

            switch (prefab.type)
            {
                case BuildingCell.CellType.Background:
                    background.Add(prefab);
                    break;
                case BuildingCell.CellType.Ground:
                    ground.Add(prefab);
                    break;
                case BuildingCell.CellType.Wall:
                    walls.Add(prefab);
                    break;
                case BuildingCell.CellType.Elevator:
                    hoistway.Add(prefab);
                    break;
                default:
                    break;
            }
        }

        // Missing categories are only logged and not stopped; the passes that use them then return
        // no cell, and nothing is placed for those slots.
        if (background.Count == 0 || ground.Count == 0 || hoistway.Count == 0 || walls.Count == 0)
        {
            Debug.LogError("There were no prefabs for some categories");
        }

        backgroundPrefabs = background.ToArray();
        groundPrefabs = ground.ToArray();
        hoistwayPrefabs = hoistway.ToArray();
        wallsPrefabs = walls.ToArray();
    }

    #endregion

    #region CELL CONSTRUCTOR METHODS
    /// <summary>
    /// Gets a new background cell prefab that matches the configuration for the specific floor and cell index in the layout
    /// </summary>
    /// <param name="floor">The floor the cell is going to be placed in</param>
    /// <param name="cellIndex">The horizontal index of the cell in the floor</param>
    /// <returns>A cell that matches the navigation configuration</returns>
    protected BuildingCell BackgroundCellConstructor(BuildingCell currentCell, BuildingCell.Placement placement, Directions connections, int floor, int cellIndex)
    {
        if (IsInsideAHoistway(floor, cellIndex))
        {
            return null;
        }
        var directionsMask = Directions.Left | Directions.Right;
        // Only the vertical links are matched for backgrounds. An interior roof cell clears every
        // link and widens the mask so that any prefab with a fitting placement passes.
        connections &= ~(Directions.Left | Directions.Right);
        var interiorRoof = BuildingCell.Placement.Interior | BuildingCell.Placement.Roof;
        if ((placement & interiorRoof) == interiorRoof)
        {
            directionsMask |= Directions.Up | Directions.Down;
            connections = Directions.None;
        }

        if (floor == 0 && useExteriors)
        {
            if (cellIndex == 0 || cellIndex == cellsPerFloor - 1)
            {
                return null;
            }
        }

        return GenericCellConstructor(currentCell, backgroundPrefabs, floor, cellIndex, BuildingCell.CellType.Background, (cell) =>
        {
            if (!cell.ContainsPlacement(placement))
            {
                return false;
            }
            //The ones that aren't exterior only have one posibility
            if (placement == BuildingCell.Placement.Interior)
            {
                // A placement of exactly Interior needs a prefab whose placement equals it, with
                // connections ignored; combined placements fall through to the connection check
                // below.
                return cell.placement == placement;
            }
            return DirectionUtilities.AreEqual(cell.connections & ~directionsMask, connections);
        });
    }

    /// <summary>
    /// Gets a new hoistway cell prefab that matches the configuration for the specific floor and cell index in the layout
    /// </summary>
    /// <param name="floor">The floor the cell is going to be placed in</param>
    /// <param name="cellIndex">The horizontal index of the cell in the floor</param>
    /// <returns>A cell that matches the navigation configuration</returns>
    protected BuildingCell HoistwayCellConstructor(BuildingCell currentCell, BuildingCell.Placement placement, Directions connections, int floor, int cellIndex)
    {

        if (connections == Directions.None)
        {
            return null;
        }

        if (!IsInsideAHoistway(floor, cellIndex))
        {
            return null;
        }

        return GenericCellConstructor(currentCell, hoistwayPrefabs, floor, cellIndex, BuildingCell.CellType.Elevator, (cell) =>
        {
            return cell.ContainsPlacement(placement);
        });
    }

    /// <summary>
    /// Gets a new walls cell prefab that matches the configuration for the specific floor and cell index in the layout
    /// </summary>
    /// <param name="floor">The floor the cell is going to be placed in</param>
    /// <param name="cellIndex">The horizontal index of the cell in the floor</param>
    /// <returns>A cell that matches the navigation configuration</returns>
    protected BuildingCell WallsCellConstructor(BuildingCell currentCell, BuildingCell.Placement placement, Directions connections, int floor, int cellIndex)
    {
        Directions directionsMask = (Directions.Up | Directions.Down);

        Directions horizontalDirections = DirectionUtilities.GetOpposite(connections) & ~(directionsMask);
        Directions cellConnections = horizontalDirections;
        // On every floor except the roof, cell 1 is given the Exterior placement, as it is the
        // first column inside the outer wall.
        if (cellIndex == 1 && floor < numberOfFloors - 1)
        {
            placement = BuildingCell.Placement.Exterior;
        }

        if (cellIndex == 0)
        {
            return null;
        }

        // A wall sits on the boundary between this cell and the one to its left. It faces Left
        // when the left neighbour opens Right, and faces Right when this cell opens Left.
        cellConnections = map[floor][cellIndex - 1];
        horizontalDirections = DirectionUtilities.GetOpposite(cellConnections & Directions.Right);
        horizontalDirections |= DirectionUtilities.GetOpposite(connections & Directions.Left);

        // When both sides are open there is no wall to place, except at an exterior slot or when
        // exteriors are turned off.
        if (DirectionUtilities.AreEqual(horizontalDirections, Directions.Left | Directions.Right)
            && placement != BuildingCell.Placement.Exterior
            && useExteriors)
        {
            return null;
        }

        return GenericCellConstructor(currentCell, wallsPrefabs, floor, cellIndex, BuildingCell.CellType.Wall, (cell) =>
        {
            return (cell.connections & ~directionsMask) == horizontalDirections && cell.ContainsPlacement(placement);
        });

    }

    protected BuildingCell GroundsCellConstructor(BuildingCell currentCell, BuildingCell.Placement placement, Directions connections, int floor, int cellIndex)
    {
        if (connections == Directions.None)
        {
            return null;
        }


        bool cellIsInsideLowerHoistway = IsInsideAHoistway(floor - 1, cellIndex);
        // Only a cell whose floor and the floor below are both hoistway gets no ground, which
        // keeps the shaft open through its middle floors.
        if (cellIsInsideLowerHoistway && IsInsideAHoistway(floor, cellIndex))
        {
            return null;
        }

        var cellInteriorConnections = Directions.Left | Directions.Right;
        Directions verticalDirections = connections & ~cellInteriorConnections;

        if (floor > 0)
        {
            Directions cellPossibleDownConnections = CellDirectionsFromCell(floor, cellIndex, -1, 0);



            if (!DirectionUtilities.Contains(cellPossibleDownConnections, Directions.Up))
            {
                verticalDirections &= ~Directions.Up;
            }
            else if (!cellIsInsideLowerHoistway)
            {
                verticalDirections |= Directions.Up;
            }

        }
        else
        {
            //If we are in the ground floor, then we don't need to worry about the cells below, we just need to remove down connections if the cell didn't have them already
            verticalDirections &= ~Directions.Down;
        }

        return GenericCellConstructor(currentCell, groundPrefabs, floor, cellIndex, BuildingCell.CellType.Ground, (cell) =>
        {
            return DirectionUtilities.Contains(cell.connections, verticalDirections) && cell.ContainsPlacement(placement);
        });
    }

    protected BuildingCell GenericCellConstructor(BuildingCell currentCell, BuildingCell[] prefabs, int floor, int cellIndex, BuildingCell.CellType cellType, Func<BuildingCell, bool> cellValidator)
    {
        BuildingCell newPrefab = RandomCellFromPrefabs(prefabs, floor, cellIndex, cellValidator);
        // The type check drops prefabs listed under the wrong category, so this method can only
        // ever return a cell of the requested type.
        if (newPrefab != null && newPrefab.type == cellType)
        {
            return newPrefab;
        }
        return null;
    }

    #endregion

    #region GENERATION

    /// <summary>
    /// Method that configures all of the elevators in the decorated structure
    /// </summary>
    protected IEnumerator ElevatorsConstructor(Directions[][] map)
    {
        GameObject parent = new GameObject();
        parent.transform.SetParent(transform);
        parent.transform.position = Vector3.zero;

        for (int i = 0; i < elevators.Length; i++)
        {
            BuildingStructureCreator.ElevatorPlacement elevatorPlacement = elevators[i];

            // With exteriors turned on, elevators in the outer columns are skipped, matching
            // IsInsideAHoistway.
            if (useExteriors && (elevatorPlacement.cell == 0 || elevatorPlacement.cell >= cellsPerFloor - 1))
            {
                continue;
            }

            int floor = elevatorPlacement.floor;
            int cellIndex = elevatorPlacement.cell;

            // This index assumes at least one elevator prefab is assigned.
            GameObject elevatorPrefab = elevatorPrefabs[UnityEngine.Random.Range(0, elevatorPrefabs.Length)].gameObject;
            GameObject elevatorObject = InstantiateDecorator(elevatorPrefab, floor, cellIndex, parent.transform);

            if (elevatorObject == null)
            {
                continue;
            }

            Elevator elevator = elevatorObject.GetComponent<Elevator>();

            if (elevator == null)
            {
                continue;
            }

            List<int> stops = new List<int>();
            for (int j = 0; j < elevatorPlacement.connectedFloors; j++)
            {
                Directions floorConnections = map[floor + j][cellIndex];
                // A floor becomes a stop when this cell opens sideways, when the left neighbour
                // opens Right, or when the right neighbour opens Left. The right neighbour is only
                // checked when cellIndex is above 0 and the left one does not open Right.
                if (DirectionUtilities.Contains(floorConnections, Directions.Right) || DirectionUtilities.Contains(floorConnections, Directions.Left) || allowElevatorsStoppingAtEveryFloor)
                {
                    stops.Add(floor + j);
                }
                else if (cellIndex > 0)
                {
                    floorConnections = map[floor + j][cellIndex - 1];
                    if (DirectionUtilities.Contains(floorConnections, Directions.Right))
                    {
                        stops.Add(floor + j);
                    }
                    else if (cellIndex < (map[floor + j].Length - 1))
                    {
                        floorConnections = map[floor + j][cellIndex + 1];
                        if (DirectionUtilities.Contains(floorConnections, Directions.Left))
                        {
                            stops.Add(floor + j);
                        }
                    }
                }

                // Doors and switches are wired on every floor the shaft covers, including floors
                // that are not stops.
                BuildingCell buildingCell = cells[(floor + j) * cellsPerFloor + cellIndex];
                if (buildingCell != null)
                {
                    foreach (ElevatorDoor elevatorDoor in buildingCell.GetComponentsInChildren<ElevatorDoor>())
                    {
                        elevatorDoor.elevator = elevator;
                        elevatorDoor.floor = floor + j;
                    }
                    foreach (ElevatorSwitch elevatorSwitch in buildingCell.GetComponentsInChildren<ElevatorSwitch>())
                    {
                        elevatorSwitch.elevator = elevator;
                        elevatorSwitch.floor = floor + j;
                    }
                }
            }


            // The elevator gets its first stop's position in world space from the estimated grid,
            // and the floor height is the cell height.
            Vector3 elevatorBasementPosition = transform.TransformPoint(PositionForCellEstimated(stops.Count > 0 ? stops[0] : floor, cellIndex));

            elevator.ConfigureElevator(elevatorBasementPosition, cellSize.y, stops.ToArray());

            //Update if enough time has happened and we are allowed still
            if (Time.realtimeSinceStartup > nextUpdateTime)
            {
                nextUpdateTime = Time.realtimeSinceStartup + updateInterval;
                yield return null;
            }
        }


        parent.transform.localPosition = Vector3.zero;
        yield return null;
    }

    protected BuildingCell RandomCellFromPrefabs(BuildingCell[] cellsPrefabs, int floor, int cellIndex, Func<BuildingCell, bool> validator)
    {
        if (cellsPrefabs == null || cellsPrefabs.Length == 0)
        {
            return null;
        }
        int total = cellsPrefabs.Length;

        int randomIndex = UnityEngine.Random.Range(0, total);

        int checkedPrefabs = 0;
        //Randomize the direction to evolve between cells: -1 can either go to the right or left
        int direction = UnityEngine.Random.value < 0.5f ? -1 : +1;

        for (; checkedPrefabs < total; checkedPrefabs++, randomIndex += direction)
        {
            if (randomIndex >= total)
            {
                randomIndex = 0;
            }
            else if (randomIndex < 0)
            {
                randomIndex = total - 1;
            }

            BuildingCell currentCell = cellsPrefabs[randomIndex];

            if (!currentCell.AvailableForFloor(floor, numberOfFloors))
            {
                continue;
            }

            if (validator == null || validator(currentCell))
            {
                return currentCell;
            }
        }
        return null;
    }


    /// <summary>
    /// The offsets are added before the bounds check, and any position outside the grid returns
    /// None, which callers read as "no link".
    /// </summary>
    public Directions CellDirectionsFromCell(int floor, int cell, int yOffset, int xOffset)
    {
        floor += yOffset;
        cell += xOffset;

        if (floor < 0 || floor >= numberOfFloors || cell < 0 || cell >= cellsPerFloor)
        {
            return Directions.None;
        }
        return map[floor][cell];
    }

    public BuildingCell GroundCellAt(int floor, int cellIndex)
    {
        if (floor < 0 || floor >= numberOfFloors || cellIndex < 0 || cellIndex >= cellsPerFloor)
        {
            return null;
        }
        return groundCells[floor * cellsPerFloor + cellIndex];
    }

    /// <summary>
    /// Locks are kept apart from the serialized reserved cells and are stored as effective indices
    /// already, so negative indices are not resolved for them.
    /// </summary>
    public void LockCell(int floor, int cellIndex, BuildingCell.CellType type, BuildingCell cell)
    {
        ReservedCellInfo info = new ReservedCellInfo();
        info.floor = info.effectiveFloor = floor;
        info.cellIndex = info.effectiveCellIndex = cellIndex;
        info.type = type;
        info.cell = cell;

        additionalReservedCellsList.Add(info);
    }
    #endregion
}

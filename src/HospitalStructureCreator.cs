using System.Collections;
using UnityEngine;

/// <summary>
/// Builds the hospital grid over several frames: random horizontal links, vertical elevator runs,
/// outer column holes, then AI node connections, with no vertical exits at the bottom and top
/// floors.
/// </summary>
public class HospitalStructureCreator : BuildingStructureCreator
{
    [Header("Hospital specific")]
    [Tooltip("Numbers close to 1 push the connections between floors towards outer walls, closer to 0, to the middle")]
    [Range(0, 1)]
    [SerializeField]
    protected float offsetRatio = 0.5f;

    public override void CreateLayout()
    {
        StartCoroutine(RandomizeBuilding());
    }

    private IEnumerator RandomizeBuilding()
    {
        progress = 0;
        // DateTime.Millisecond is only the 0-999 component of the current second, so this time
        // slice resets at each second boundary.
        nextUpdateTime = System.DateTime.Now.Millisecond + updateInterval;

        lockedNodes.Clear();
        // The first pass fills the first quarter of progress, split evenly across all cells.
        float progressProportion = 0.25f / (numberOfFloors * cellsPerFloor);
        int currentCell = 0;

        // create an array of floors, each with the desired number of cells
        map = new Directions[numberOfFloors][];

        int floor = 0, cell = 0;

        // allocate memory for all floors and nodes
        for (floor = 0; floor < numberOfFloors; ++floor)
        {
            map[floor] = new Directions[cellsPerFloor];
        }

        nodes = new AI.Pathfinding.AIGraphNode[numberOfFloors * cellsPerFloor];

        helper = new BuildingStructureHelper(map, nodes, numberOfFloors, cellsPerFloor);

        discardedNodes.Clear();
        helper.SetReservedCells(reservedCells, ref lockedNodes);

        if (cellReservation != null) cellReservation.OnCreatorWillStart(this);

        // first pass - create a matrix with random directions at each cell
        for (floor = 0; floor < numberOfFloors; ++floor)
        {
            // calculate which directions can be used to navigate at the current cell
            // create the map for the current floor

            // we generate the first layout randomly - we then connect them differently
            for (cell = 0; cell < cellsPerFloor; ++cell)
            {
                var node = helper.NodeAt(floor, cell);
                if (node == null) node = new AI.Pathfinding.AIGraphNode();

                node.position = new Vector3(cell, floor, 0f);
                nodes[cell + (floor * cellsPerFloor)] = node;

                // Reserved cells keep the directions set for them and are not randomised.
                if (lockedNodes.Contains(node)) continue;
                var nodeLeft = helper.NodeAt(floor, cell - 1);
                var nodeRight = helper.NodeAt(floor, cell + 1);

                // The bit pointing back at this cell is masked from each neighbour's directions
                // before they are combined for this cell.
                var directionsLeft = ConnectionDirectionsForNode(nodeLeft) & ~Directions.Right;
                var directionsRight = ConnectionDirectionsForNode(nodeRight) & ~Directions.Left;

                // we have the horizontal directions
                Directions directions = directionsLeft | directionsRight;

                // we don't allocate the vertical bits
                directions = directions & ~(Directions.Up | Directions.Down);
                map[floor][cell] = directions;

                progress = progressProportion * ++currentCell;



                if (System.DateTime.Now.Millisecond > nextUpdateTime)
                {
                    nextUpdateTime = System.DateTime.Now.Millisecond + updateInterval;
                    yield return null;
                }
            }
        }

        // floorMap trails one floor behind the loop, so bits set on it describe the floor below
        // the current one.
        Directions[] floorMap = map[0];

        int consecutiveFloorsRemaining = Random.Range(1, maximunFloorsForElevator + 1);

        // now we need to connect the floors vertically
        int cellIndex = SelectStartingElevatorNode(1, map[0], map[1], -1);
        for (floor = 1; floor < numberOfFloors && cellIndex >= 0; ++floor)
        {
            var currentNode = helper.NodeAt(floor, cellIndex);

            // elevator cannot end at unacessible floors (or it would be considered the new top floor)
            if (lockedNodes.Contains(currentNode))
            {
                // A reserved cell above ends the elevator with only a Down link, and the shaft is
                // restarted.
                floorMap[cellIndex] |= Directions.Down;
                consecutiveFloorsRemaining = 0;
            }
            else
            {
                floorMap[cellIndex] |= (Directions.Up | Directions.Down);
                consecutiveFloorsRemaining -= 1;
            }

            // end the current elevator and build another
            if (consecutiveFloorsRemaining <= 0)
            {
                // Closing the top of this shaft and opening a new one at a different column keeps
                // elevators from joining into a single shaft.
                floorMap[cellIndex] = floorMap[cellIndex] & ~Directions.Up;
                cellIndex = SelectStartingElevatorNode(floor, floorMap, map[floor], cellIndex);
                if (cellIndex < 0) break;
                floorMap[cellIndex] |= Directions.Up;
                consecutiveFloorsRemaining = Random.Range(1, maximunFloorsForElevator + 1);
            }

            floorMap = map[floor];
        }

        // let's reconnect all the column cells (first and last) so that they can be traversed vertically
        for (floor = 0; floor < numberOfFloors; ++floor)
        {
            floorMap = map[floor];
            Directions cellAbove = Directions.None;

            // first and last cell
            for (cellIndex = 0; cellIndex < cellsPerFloor; cellIndex += (cellsPerFloor - 1))
            {
                var currentNode = helper.NodeAt(floor, cellIndex);

                // no need to change inaccessible cells
                if (lockedNodes.Contains(currentNode))
                    continue;

                        // CONNECT COLUMN CELLS TO THINGS ABOVE AND BELOW THEM HORIZONTALLY

                        // the first floor type can only be connected to its top
                // we connect the spaces to the other contiguous normal floors and falses floors (to avoid closing a floor too much)
                if (floor < (numberOfFloors - 1))
                {
                    cellAbove = map[floor + 1][cellIndex];
                    // Under a vertical link above, the column is connected sideways so that link
                    // stays reachable.
                    if (DirectionUtilities.ContainsAny(cellAbove, Directions.Up | Directions.Down))
                    {
                        helper.ConnectCellHorizontally(floor, cellIndex, Directions.Left | Directions.Right, lockedNodes, true);
                        continue;
                    }
                }

                // if it is not above the last floor, maybe we can make a hole
                if (Random.value > outsideWallsProbability && !DirectionUtilities.ContainsAny(cellAbove, Directions.Up | Directions.Down) && !DirectionUtilities.ContainsAny(floorMap[cellIndex], Directions.Up | Directions.Down))
                {
                    helper.ConnectCellHorizontally(floor, cellIndex, Directions.Left | Directions.Right, lockedNodes, false);
                    // The cell becomes an open hole with no directions and is listed as discarded.
                    floorMap[cellIndex] = Directions.None;

                    discardedNodes.Add(helper.NodeAt(floor, cellIndex));
                }

                if (System.DateTime.Now.Millisecond > nextUpdateTime)
                {
                    nextUpdateTime = System.DateTime.Now.Millisecond + updateInterval;
                    yield return null;
                }
            }
        }

        progress = 0.25f;

        DisconnectHolesFromFloor();

        progress = 0.4f;

        progress = 0.6f;

        // traverse the nodes connecting the AI nodes - do not update horizontal connections
        for (floor = 0; floor < numberOfFloors; ++floor)
        {
            for (cell = 0; cell < cellsPerFloor; ++cell)
            {
                var node = helper.NodeAt(floor, cell);

                Directions connections = map[floor][cell];
                ConnectNode(node, connections, floor, cell, false);

                if (System.DateTime.Now.Millisecond > nextUpdateTime)
                {
                    nextUpdateTime = System.DateTime.Now.Millisecond + updateInterval;
                    yield return null;
                }
            }
        }

        ConnectIsolatedAreas();

        CleanCurrentWalls();
        ClearElevatorEnds();

        progress = 0.95f;

        // top and bottom cells are "hanging" for the hospital
        floorMap = map[0];
        Directions[] topMap = map[numberOfFloors - 1];

        for (cell = 0; cell < cellsPerFloor; ++cell)
        {
            var node = helper.NodeAt(0, cell);
            if (lockedNodes.Contains(node)) continue;

            // Exits below the ground floor and above the top floor are removed; reserved ground
            // cells are skipped.
            floorMap[cell] = floorMap[cell] & ~Directions.Down;
            topMap[cell] = topMap[cell] & ~Directions.Up;
        }

        // traverse the nodes connecting the AI nodes - do not update horizontal connections - update again to make sure everything is ok
        for (floor = 0; floor < numberOfFloors; ++floor)
        {
            for (cell = 0; cell < cellsPerFloor; ++cell)
            {
                var node = helper.NodeAt(floor, cell);

                Directions connections = map[floor][cell];
                ConnectNode(node, connections, floor, cell, false);

                if (System.DateTime.Now.Millisecond > nextUpdateTime)
                {
                    nextUpdateTime = System.DateTime.Now.Millisecond + updateInterval;
                    yield return null;
                }
            }
        }

        // Listeners such as the gameplay decorator run before progress reaches 1.
        if (endListeners != null) endListeners();

        progress = 1;
    }

    /// <summary>
    /// Look for the first elevator node that is not on the top or bottom floors and not a forbidden index
    /// </summary>
    protected int SelectStartingElevatorNode(int floor, Directions[] floorBelowMap, Directions[] floorMap, int forbiddenIndex)
    {
        // Indexes 0 and maxIndex - 1 are outer columns and are never returned; the scan wraps from
        // the last inner index back to 1.
        int maxIndex = floorMap.Length;
        int index = Random.Range(1, maxIndex - 1);

        for (int i = 0; i < maxIndex - 2; ++i, ++index)
        {
            if (index == maxIndex - 1) index = 1;
            if (index == forbiddenIndex) continue;

            var node = helper.NodeAt(floor, index);

            if (lockedNodes.Contains(node))
                continue;

            // we cannot start an elevator on another elevator
            Directions belowDir = floorBelowMap[index];

            if (DirectionUtilities.ContainsAny(belowDir, Directions.Up | Directions.Down)) continue;
            var nodeBelow = helper.NodeAt(floor - 1, index);
            if (lockedNodes.Contains(nodeBelow))
                continue;

            return index;
        }

        // Returns -1 when no inner cell qualifies; callers index the map with the result.
        return -1;
    }
}

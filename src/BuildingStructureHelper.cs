/*
 * Keeps a building's connection grid and node array in step and edits them. Reserved cells get
 * fixed connection flags and a node that goes into a locked set. The Connect methods join or cut
 * edges by setting matching flags on both cells, unless the neighbour is locked. AreConnected
 * reads those flags back, and NodesNextTo lists grid neighbours for a search. Positions use x as
 * cell and y as floor, and nodes are stored floor by floor at cell + floor * cellsPerFloor.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using AI.Pathfinding;

public class BuildingStructureHelper
{
    /// <summary>
    /// Indexed [floor][cell]; each entry is the flag set of sides through which that cell connects.
    /// </summary>
    protected Directions[][] map;
    /// <summary>
    /// Flat and floor-major; a slot stays null until a reserved cell creates its node. With 10
    /// cells per floor, floor 2 cell 3 is slot 23.
    /// </summary>
    protected AIGraphNode[] nodes;
    protected int numberOfFloors, cellsPerFloor;

    /// <summary>
    /// The four connection fields are merged with a bitwise OR, so any of them may carry part of
    /// the flags.
    /// </summary>
    [Serializable]
    public struct ReservedCellInfo
    {
        public int floor, cellIndex;

        public Directions connections, connections_2, connections_3, connections_4;
    }

    public BuildingStructureHelper (Directions[][] map_, AIGraphNode[] nodes_, int numberOfFloors_, int cellsPerFloor_)
    {
        map = map_;
        nodes = nodes_;
        numberOfFloors = numberOfFloors_;
        cellsPerFloor = cellsPerFloor_;
    }

    public void SetReservedCells (ReservedCellInfo[] reservedCells, ref HashSet<AIGraphNode> lockedNodes)
    {
        for (int i = 0; i < reservedCells.Length; i++)
        {
            ReservedCellInfo reservedCell = reservedCells[i];
            int cellIndex = reservedCell.cellIndex;
            int floor = reservedCell.floor;

            // Negative indices count from the end: with 10 cells per floor, -1 becomes 9, while
            // -11 becomes -1 and is skipped by the range check below.
            if (cellIndex < 0)
                cellIndex = cellsPerFloor + cellIndex;
            if (floor < 0)
                floor = numberOfFloors + floor;

            if (cellIndex < 0 || cellIndex >= cellsPerFloor || floor < 0 || floor >= numberOfFloors)
                continue;

            // Replaces whatever flags the cell had rather than merging with them.
            map[floor][cellIndex] = reservedCell.connections | reservedCell.connections_2 | reservedCell.connections_3 | reservedCell.connections_4;

            // Create node if not existing
            AIGraphNode node = NodeAt(floor, cellIndex);
            if (node == null)
            {
                node = new AIGraphNode();
                // x holds the cell and y the floor, the layout AreConnected reads back.
                node.position = new Vector3(cellIndex, floor, 0);
                nodes[cellIndex + floor * cellsPerFloor] = node;
            }

            // The node is added even if it already existed, so the Connect methods will not change
            // flags between it and a neighbour when called for that neighbour.
            lockedNodes.Add(node);
        }
    }

    /// <summary>
    /// Single-cell form of SetReservedCells, with the same negative-index wrapping and out-of-range
    /// skipping.
    /// </summary>
    public void AddReservedCell (int floor, int cellIndex, Directions directions, ref HashSet<AIGraphNode> lockedNodes)
    {
        if (cellIndex < 0)
            cellIndex = cellsPerFloor + cellIndex;
        if (floor < 0)
            floor = numberOfFloors + floor;

        if (cellIndex < 0 || cellIndex >= cellsPerFloor || floor < 0 || floor >= numberOfFloors)
            return;

        map[floor][cellIndex] = directions;

        // Create node if not existing
        AIGraphNode node = NodeAt(floor, cellIndex);
        if (node == null)
        {
            node = new AIGraphNode();
            node.position = new Vector3(cellIndex, floor, 0);
            nodes[cellIndex + floor * cellsPerFloor] = node;
        }

        lockedNodes.Add(node);
    }

    /// <summary>
    /// Returns null both for out-of-range coordinates and for empty slots; the floor comes first.
    /// </summary>
    public AIGraphNode NodeAt (int floor, int cell)
    {
        if (cell < 0 || cell >= cellsPerFloor)
            return null;
        if (floor < 0 || floor >= numberOfFloors)
            return null;

        return nodes[cell + floor * cellsPerFloor];
    }

    /// <summary>
    /// Both positions index the map directly, so they must lie inside the grid.
    /// </summary>
    public bool AreConnected (Vector3 a, Vector3 b)
    {
        Vector3 direction = b - a;

        // Are separated too much
        if (direction.sqrMagnitude > 1)
            return false;

        Directions map_a = map[(int) a.y][(int) a.x];
        Directions map_b = map[(int) b.y][(int) b.x];
        Directions directions = DirectionUtilities.VectorToDirection(direction, float.Epsilon);

        // Different floor
        if (direction.y > 0) // Up
            return DirectionUtilities.Contains(map_b, Directions.Down) && DirectionUtilities.Contains(map_a, Directions.Up);
        else if (direction.y < 0) // Down
            return DirectionUtilities.Contains(map_a, Directions.Down) && DirectionUtilities.Contains(map_b, Directions.Up);

        // Horizontal nodes
        return DirectionUtilities.Contains(map_a, directions) && DirectionUtilities.Contains(map_b, DirectionUtilities.GetOpposite(directions));
    }

    /// <summary>
    /// Joins (connect true) or cuts (false) the left and/or right link named in directions, always
    /// writing both cells so AreConnected stays symmetric. A side is skipped at the floor edge or
    /// when that neighbour's node is locked; a missing neighbour node is null, is not in the set
    /// and does not block.
    /// </summary>
    public void ConnectCellHorizontally (int floor, int cell, Directions directions, HashSet<AIGraphNode> lockedNodes, bool connect = true)
    {
        if (floor < 0 || floor >= numberOfFloors || cell < 0 || cell >= cellsPerFloor)
            return;

        Directions[] floorMap = map[floor];
        AIGraphNode cellNode_Left = NodeAt(floor, cell - 1);
        AIGraphNode cellNode_Right = NodeAt(floor, cell + 1);

        if (connect)
        {
            if (cell > 0 && DirectionUtilities.Contains(directions, Directions.Left) && !lockedNodes.Contains(cellNode_Left))
            {
                floorMap[cell - 1] |= Directions.Right;
                floorMap[cell] |= Directions.Left;
            }
            if (cell < cellsPerFloor - 1 && DirectionUtilities.Contains(directions, Directions.Right) && !lockedNodes.Contains(cellNode_Right))
            {
                floorMap[cell + 1] |= Directions.Left;
                floorMap[cell] |= Directions.Right;
            }
        }
        else
        {
            if (cell > 0 && DirectionUtilities.Contains(directions, Directions.Left) && !lockedNodes.Contains(cellNode_Left))
            {
                floorMap[cell - 1] &= ~Directions.Right;
                floorMap[cell] &= ~Directions.Left;
            }
            if (cell < cellsPerFloor - 1 && DirectionUtilities.Contains(directions, Directions.Right) && !lockedNodes.Contains(cellNode_Right))
            {
                floorMap[cell + 1] &= ~Directions.Left;
                floorMap[cell] &= ~Directions.Right;
            }
        }
    }

    /// <summary>
    /// Vertical counterpart: Down pairs this floor with floor - 1 and Up with floor + 1, with the
    /// same edge and lock checks.
    /// </summary>
    public void ConnectCellVertically (int floor, int cell, Directions directions, HashSet<AIGraphNode> lockedNodes, bool connect = true)
    {
        if (floor < 0 || floor >= numberOfFloors || cell < 0 || cell >= cellsPerFloor)
            return;

        Directions[] floorMap = map[floor];
        AIGraphNode cellNode_Up = NodeAt(floor - 1, cell);
        AIGraphNode cellNode_Down = NodeAt(floor + 1, cell);

        if (connect)
        {
            if (floor > 0 && DirectionUtilities.Contains(directions, Directions.Down) && !lockedNodes.Contains(cellNode_Up))
            {
                map[floor - 1][cell] |= Directions.Up;
                floorMap[cell] |= Directions.Down;
            }
            if (floor < numberOfFloors - 1 && DirectionUtilities.Contains(directions, Directions.Up) && !lockedNodes.Contains(cellNode_Down))
            {
                map[floor + 1][cell] |= Directions.Down;
                floorMap[cell] |= Directions.Up;
            }
        }
        else
        {
            if (floor > 0 && DirectionUtilities.Contains(directions, Directions.Down) && !lockedNodes.Contains(cellNode_Up))
            {
                map[floor - 1][cell] &= ~Directions.Up;
                floorMap[cell] &= ~Directions.Down;
            }
            if (floor < numberOfFloors - 1 && DirectionUtilities.Contains(directions, Directions.Up) && !lockedNodes.Contains(cellNode_Down))
            {
                map[floor + 1][cell] &= ~Directions.Down;
                floorMap[cell] &= ~Directions.Up;
            }
        }
    }

    /// <summary>
    /// Takes the left/right and lower/upper neighbours, only the inward one at an edge. Entries may
    /// be null where no node exists, and any entry in discardedNodes is dropped.
    /// </summary>
    public List<AIGraphNode> NodesNextTo (int nodeX, int nodeY, HashSet<AIGraphNode> discardedNodes)
    {
        List<AIGraphNode> newNodes = new List<AIGraphNode>();

        if (nodeX > 0 && nodeX < cellsPerFloor - 1)
        {
            newNodes.Add(NodeAt(nodeY, nodeX - 1));
            newNodes.Add(NodeAt(nodeY, nodeX + 1));
        }
        else if (nodeX > 0)
            newNodes.Add(NodeAt(nodeY, nodeX - 1));
        else
            newNodes.Add(NodeAt(nodeY, nodeX + 1));

        if (nodeY > 0 && nodeY < numberOfFloors - 1)
        {
            newNodes.Add(NodeAt(nodeY - 1, nodeX));
            newNodes.Add(NodeAt(nodeY + 1, nodeX));
        }
        else if (nodeY > 0)
            newNodes.Add(NodeAt(nodeY - 1, nodeX));
        else
            newNodes.Add(NodeAt(nodeY + 1, nodeX));

        // Remove discarded nodes
        for (int i = 0; i < newNodes.Count; i++)
        {
            if (discardedNodes.Contains(newNodes[i]))
            {
                newNodes.RemoveAt(i);
                // Steps back so the element shifted into slot i is checked too.
                i--;
            }
        }

        return newNodes;
    }
}

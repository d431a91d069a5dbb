/*
 * Reserves rectangular blocks of building cells before the structure creator fills its grid. For
 * each group, InjectReservedGroups resolves the allowed anchor ranges against the creator's floor
 * and cell counts. It then scans from a random anchor, wrapping around, until every block cell is
 * free and agrees with any locked neighbour. The first block that fits is copied and shifted to
 * absolute positions, and each of its cells is locked in the creator, with its connections, and in
 * the decorator, with its type and cell.
 */
using System;
using UnityEngine;

/// <summary>
/// Reserves one or more groups of building cells for custom decoration.<br/>
/// Relies on BuildingDecorator to apply the specified cells for the BSC inputs it receives.
/// </summary>
public class BuildingStructureCellGroupReservation : MonoBehaviour
{
    /// <summary>
    /// A group's block size, the ranges where its bottom-left cell may be anchored, and one entry
    /// per block cell; the hidden bounds are scratch values filled by ExtractValues.
    /// </summary>
    [Serializable]
    public struct ReservedGroupInfo
    {
        [Tooltip("Number of horizontal cells that the group needs")]
        public int groupWidth;
        [Tooltip("Number of vertical cells (floors) that the group needs")]
        public int groupHeight;
        /// <summary>
        /// Bounds for the anchor floor; negative values count back from the total number of floors.
        /// </summary>
        public GARNOVO.NumericPair floorsRange;
        public GARNOVO.NumericPair cellsRange;
        [Tooltip("Position should be inside the group, so 0,0, refers to left bottom")]
        public CellInGroupInfo[] cellsInGroup;
        /// <summary>
        /// Resolved bounds; each max is exclusive, since anchors are drawn with the integer
        /// Random.Range and wrap back on reaching it.
        /// </summary>
        [HideInInspector]
        public int minFloor;
        [HideInInspector]
        public int maxFloor;
        [HideInInspector]
        public int minCell;
        [HideInInspector]
        public int maxCell;

        /// <summary>
        /// The cell array is duplicated so that FixToBasePosition on the copy leaves the serialized
        /// relative positions untouched; elements are structs copied by value, though their
        /// BuildingCell references are shared.
        /// </summary>
        public ReservedGroupInfo Copy()
        {
            ReservedGroupInfo copy = new ReservedGroupInfo();
            copy.groupWidth = this.groupWidth;
            copy.groupHeight = this.groupHeight;
            copy.floorsRange = this.floorsRange;
            copy.cellsRange = this.cellsRange;
            copy.cellsInGroup = new CellInGroupInfo[this.cellsInGroup.Length];
            Array.Copy(this.cellsInGroup, copy.cellsInGroup, this.cellsInGroup.Length);
            copy.minFloor = minFloor;
            copy.maxFloor = maxFloor;
            copy.minCell = minCell;
            copy.maxCell = maxCell;
            return copy;
        }

        /// <summary>
        /// Rounds each bound and turns a negative one into an offset from the end: with 10 floors,
        /// a range of -4 to -1 resolves to minFloor 6 and maxFloor 9.
        /// </summary>
        public void ExtractValues(int totalFloors, int totalCells)
        {
            minFloor = Mathf.RoundToInt(floorsRange.min);
            if (minFloor < 0)
            {
                minFloor = totalFloors + minFloor;
            }
            maxFloor = Mathf.RoundToInt(floorsRange.max);
            if (maxFloor < 0)
            {
                maxFloor = totalFloors + maxFloor;
            }
            minCell = Mathf.RoundToInt(cellsRange.min);
            if (minCell < 0)
            {
                minCell = totalCells + minCell;
            }
            maxCell = Mathf.RoundToInt(cellsRange.max);
            if (maxCell < 0)
            {
                maxCell = totalCells + maxCell;
            }
        }

        /// <summary>
        /// Returns the first entry at that relative position and throws when there is none, so
        /// cellsInGroup must cover every cell of the width by height block.
        /// </summary>
        public CellInGroupInfo CellInGroup(int floor, int cellIndex)
        {
            for (int i = 0; i < cellsInGroup.Length; i++)
            {
                CellInGroupInfo c = cellsInGroup[i];
                if (c.cellIndex == cellIndex && c.floor == floor)
                {
                    return c;
                }
            }
            throw new Exception("Cell not found for [" + floor + "][" + cellIndex + "]");
        }

        public void FixToBasePosition(int baseFloor, int baseCell)
        {
            for (int i = 0; i < cellsInGroup.Length; i++)
            {
                CellInGroupInfo c = cellsInGroup[i];
                c.cellIndex += baseCell;
                c.floor += baseFloor;
                // CellInGroupInfo is a struct, so the shifted copy must be written back into the
                // array.
                cellsInGroup[i] = c;
            }
        }
    }

    /// <summary>
    /// One cell of a group, positioned relative to the group's bottom-left until FixToBasePosition
    /// shifts it; connections go to the creator, type and cell to the decorator.
    /// </summary>
    [Serializable]
    public struct CellInGroupInfo
    {
        public int floor;
        public int cellIndex;
        [BitMask(typeof(Directions))]
        public Directions connections;
        public BuildingCell.CellType type;
        public BuildingCell cell;
    }

    [SerializeField]
    protected BuildingDecorator decorator;

    [SerializeField]
    protected ReservedGroupInfo[] groups = new ReservedGroupInfo[0];


    public void OnCreatorWillStart(BuildingStructureCreator creator)
    {
        InjectReservedGroups(creator);
    }

    public void InjectReservedGroups(BuildingStructureCreator creator)
    {
        int totalFloors = creator.numberOfFloors;
        int totalCells = creator.cellsPerFloor;
        for (int i = 0; i < groups.Length; i++)
        {
            // baseInfo is a copy of the array element, so the bounds filled by ExtractValues stay
            // local to this call.
            ReservedGroupInfo baseInfo = groups[i];
            baseInfo.ExtractValues(totalFloors, totalCells);

            int minFloor = baseInfo.minFloor;
            int maxFloor = baseInfo.maxFloor;
            int minCell = baseInfo.minCell;
            int maxCell = baseInfo.maxCell;
            // These are the numbers of anchor floors and cells tried; with equal min and max
            // nothing is tried and the group is skipped.
            int floorsRange = maxFloor - minFloor;
            int cellsRange = maxCell - minCell;
            int myGroupWidth = baseInfo.groupWidth;
            int myGroupHeight = baseInfo.groupHeight;
            if (myGroupWidth <= 0 || myGroupHeight <= 0)
            {
                continue;
            }
            // With minFloor 6 and maxFloor 9, three floors are tried: a random start of 8 gives 8,
            // then wraps to 6, then 7. The cell search within each floor wraps the same way.
            int initialFinalFloor = UnityEngine.Random.Range(minFloor, maxFloor);
            int finalCell = 0;
            bool foundGroup = false;
            for (int f = 0; f < floorsRange; f++)
            {
                if (initialFinalFloor >= maxFloor)
                {
                    initialFinalFloor = minFloor;
                }
                foundGroup = false;
                finalCell = UnityEngine.Random.Range(minCell, maxCell);
                for (int c = 0; c < cellsRange; c++)
                {
                    if (finalCell >= maxCell)
                    {
                        finalCell = minCell;
                    }
                    // The anchor is the block's bottom-left cell and the block grows up and to the
                    // right; it fits until one cell is locked or fails a neighbour check.
                    foundGroup = true;
                    int groupFloor = initialFinalFloor;
                    int relativeFloor = 0;
                    for (int rf = 0; rf < myGroupHeight && foundGroup; rf++)
                    {
                        int lastCell = finalCell;
                        int relativeCell = 0;
                        for (int rc = 0; rc < myGroupWidth && foundGroup; rc++)
                        {
                            if (creator.IsLocked(groupFloor, lastCell))
                            {
                                foundGroup = false;
                                break;
                            }
                            CellInGroupInfo info = baseInfo.CellInGroup(relativeFloor, relativeCell);
                            // Each block cell is checked against its four neighbours; neighbours
                            // that are not locked always pass, so only already locked cells
                            // constrain the placement.
                            foundGroup = foundGroup && CanBeConnected(creator, groupFloor, lastCell, info, groupFloor - 1, lastCell);
                            foundGroup = foundGroup && CanBeConnected(creator, groupFloor, lastCell, info, groupFloor + 1, lastCell);
                            foundGroup = foundGroup && CanBeConnected(creator, groupFloor, lastCell, info, groupFloor, lastCell - 1);
                            foundGroup = foundGroup && CanBeConnected(creator, groupFloor, lastCell, info, groupFloor, lastCell + 1);
                            if (!foundGroup)
                            {
                                break;
                            }
                            lastCell++;
                            relativeCell++;
                        }
                        groupFloor++;
                        relativeFloor++;
                    }
                    if (foundGroup)
                    {
                        break;
                    }
                    finalCell++;
                }
                if (foundGroup)
                {
                    break;
                }
                initialFinalFloor++;
            }
            if (!foundGroup)
            {
                continue;
            }

            // found a group
            ReservedGroupInfo fixedInfo = baseInfo.Copy();
            fixedInfo.FixToBasePosition(initialFinalFloor, finalCell);
            foreach (CellInGroupInfo c in fixedInfo.cellsInGroup)
            {
                creator.LockCell(c.floor, c.cellIndex, c.connections);
                decorator.LockCell(c.floor, c.cellIndex, c.type, c.cell);
            }
        }
        // Only in play mode is the group list released after injection; outside play mode the
        // configured groups remain.
        if (Application.isPlaying)
        {
            groups = null;
        }
    }


    /// <summary>
    /// Returns true when neighbour b is free; otherwise both cells must open towards each other.
    /// With b one floor above a, b needs Down and the group's cell a needs Up; with a at cell 3 and
    /// b at cell 4, a needs the direction towards b and b its opposite.
    /// </summary>
    protected bool CanBeConnected(BuildingStructureCreator creator, int aFloor, int aCell, CellInGroupInfo cellInfo, int bFloor, int bCell)
    {
        if (!creator.IsLocked(bFloor, bCell))
        {
            return true;
        }
        // The candidate cell is not locked yet, so its planned connections are the group's.
        Directions aConnections = cellInfo.connections;
        Directions bConnections = creator.ConnectionsAt(bFloor, bCell);
        // As in BuildingStructureHelper.AreConnected: x = cell, y = floor, from a to b.
        Vector3 fromAtoB = new Vector3(bCell - aCell, bFloor - aFloor, 0f);
        // This direction decides only horizontal neighbours; vertical ones are settled by the Up
        // and Down checks below.
        Directions dirFromAtoB = DirectionUtilities.VectorToDirection(fromAtoB, float.Epsilon);
        if (fromAtoB.y > 0)
        {
            return bConnections.Contains(Directions.Down) && aConnections.Contains(Directions.Up);
        }
        if (fromAtoB.y < 0)
        {
            return aConnections.Contains(Directions.Down) && bConnections.Contains(Directions.Up);
        }
        return aConnections.Contains(dirFromAtoB) && bConnections.Contains(dirFromAtoB.GetOpposite());
    }
}

/*
 * Builds a random level as a grid of rooms inside a coroutine that spreads the work over frames
 * and reports progress. Generation runs backwards from a final room at cell (0,0).
 * CreateBasicStructure chains rooms with two or more entrances, adds transit rooms after each one
 * and can end in a starting room. BranchPath then grows side branches from open entrances, with a
 * lower chance of branching the deeper a room is. ConnectRooms joins two rooms: it picks a free,
 * compatible entrance, aligns the new room's connect point to it and records the room in
 * coordinatesToRooms, which blocks overlaps. When done, an initial room is chosen among the
 * candidates and endListeners fire.
 */
using GARNOVO;
using GARNOVO.FMODExtensions;
using FMODUnity;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RoomRandomBuilder : ILevelBuilder
{
    public delegate void BuilderEvent(RoomRandomBuilder builder);

    /// <summary>
    /// Base branching probability. BranchPath subtracts branchDeepness times
    /// branchingDecreasePerBranch from it.
    /// </summary>
    [Range(0, 1)]
    public float branchingFactor = 0;

    [Tooltip("Optional: if they are specified, the players start in one of them")]
    [SerializeField]
    protected Room[] startingRoomPrefabs = new Room[0];

    [Tooltip("Should the players start in one of the designated starting rooms")]
    [SerializeField]
    protected bool useStartingRooms = true;

    [SerializeField]
    protected Room[] finalRoomPrefabs = new Room[0];
    /// <summary>
    /// Length of the main path, counting the final room and, when used, the starting room. Branch
    /// rooms at exactly this depth also become initial candidates.
    /// </summary>
    public int numberOfRooms = 5;
    [Range(0, 1)]
    [SerializeField]
    protected float branchingDecreasePerBranch = 0.25f;
    [SerializeField]
    protected Room[] roomPrefabs = new Room[0];
    [SerializeField]
    protected Room[] transitRoomPrefabs = new Room[0];
    /// <summary>
    /// Main path rooms plus branch rooms. Transit rooms are kept separately.
    /// </summary>
    protected Room[] mCreatedRooms = new Room[0];
    protected Room[] mCreateTransitRooms = new Room[0];

    public Room[] createdRooms
    {
        get
        {
            return mCreatedRooms;
        }
        protected set
        {
            mCreatedRooms = value;
        }
    }
    public Room[] createdTransitRooms
    {
        get
        {
            return mCreateTransitRooms;
        }
        protected set
        {
            mCreateTransitRooms = value;
        }
    }
    public Room[] mainPathRooms
    {
        get; protected set;
    }
    public Room initialRoom
    {
        get; protected set;
    }
    public Room lastRoom
    {
        get
        {
            // Index 0 is the final room because the path is built backwards from it.
            if(mainPathRooms.Length == 0)
            {
                return null;
            }
            else
            {
                return mainPathRooms[0];
            }
        }
    }
    public float progress
    {
        get; protected set;
    }

    /// <summary>
    /// Real-time threshold. Generation loops yield a frame once it has passed, which happens
    /// roughly every updateInterval seconds.
    /// </summary>
    protected float nextUpdateTime;
    protected int iter;
    protected float updateInterval = 0.03333333f;
    /// <summary>
    /// roomsOpen counts rooms that still have open directions during BranchPath. maxIter caps the
    /// number of BranchPath passes.
    /// </summary>
    protected int roomsOpen = 10;
    protected int maxIter = 10;
    /// <summary>
    /// Occupied grid cells, keyed by x and then by y.
    /// </summary>
    protected Dictionary<int, Dictionary<int, Room>> coordinatesToRooms = new Dictionary<int, Dictionary<int, Room>>();

    public BuilderEvent endListeners;

    public override void CreateLayout()
    {
        // The previous layout is destroyed before a new one starts.
        RemoveCreatedRooms();
        StartCoroutine(RandomizeBuilding());
    }

    IEnumerator RandomizeBuilding()
    {
        progress = 0;
        // Defer a frame to update the progress 
        yield return null;
        List<Room> createdRooms_ = new List<Room>(numberOfRooms);
        List<Room> createdTransitRooms_ = new List<Room>(numberOfRooms - 1);
        List<Room> initialCandidates = new List<Room>(1);
        // Yielding on a nested coroutine waits until that coroutine has finished.
        yield return StartCoroutine(CreateBasicStructure(initialCandidates, createdRooms_, createdTransitRooms_));
        // Captured before branching, so it holds only the final room and the path rooms.
        mainPathRooms = createdRooms_.ToArray();
        progress = 0.6f;
        yield return StartCoroutine(BranchPath(createdRooms_, initialCandidates));
        createdRooms = createdRooms_.ToArray();
        createdTransitRooms = createdTransitRooms_.ToArray();
        // Range with int bounds excludes the upper bound, so any candidate can be picked.
        initialRoom = initialCandidates[UnityEngine.Random.Range(0, initialCandidates.Count)];
        initialRoom.SetAsInitialRoom();
        progress = 1;
        if (endListeners!=null)
        {
            endListeners(this);
        }
    }

    protected IEnumerator CreateBasicStructure(List<Room> initialCandidates, List<Room> createdRooms_, List<Room> createdTransitRooms_)
    {
        // Depth starts at 1 here. Each connected room gets its parent's depth plus one, so depth
        // counts rooms from the end of the level.
        Room finalRoom = CreateRoom(finalRoomPrefabs[UnityEngine.Random.Range(0, finalRoomPrefabs.Length)]);
        finalRoom.branchDeepness = 1;
        finalRoom.x = 0;
        finalRoom.y = 0;
        PlaceRoomAtCoordinates(finalRoom, 0, 0);
        // The path continues from the first transit room, or from the final room itself when none
        // was created.
        Room[] transitRooms = CreateTransitRoomsFor(finalRoom);
        Room lastRoom = finalRoom;
        if (transitRooms.Length > 0)
        {
            lastRoom = transitRooms[0];
        }
        createdRooms_.Add(finalRoom);
        createdTransitRooms_.AddRange(transitRooms);
        Room candidateRoom;
        int nRoomsPrefabs = roomPrefabs.Length;
        // Example: numberOfRooms 5 with starting rooms gives 3 loop rooms, plus the final and
        // starting rooms.
        int limit = numberOfRooms - 1; // One for the final room
        if(useStartingRooms && startingRoomPrefabs.Length > 0)
        {
            --limit; // One for the initial room
        }
        List<Room> roomPrefabsShuffled = new List<Room>(roomPrefabs);
        roomPrefabsShuffled.Shuffle();
        // The index is incremented before use, so the first candidate tried is the one after this
        // random start, wrapping at the end of the list.
        int index = UnityEngine.Random.Range(0, nRoomsPrefabs);
        int roomsBeforeShuffling = nRoomsPrefabs;
        for (int i = 0; i < limit; ++i)
        {
            for (int j = 0; j < nRoomsPrefabs; ++j)
            {
                ++index;
                if (index >= nRoomsPrefabs)
                {
                    index = 0;
                }
                candidateRoom = roomPrefabsShuffled[index];
                // Path rooms need at least two entrances, one to be entered through and one to
                // continue from.
                if (candidateRoom.NumberOfEntrances() < 2)
                {
                    continue;
                }
                Directions compatibleDirections = CompatibleDirections(lastRoom, candidateRoom);
                // ConnectRooms returns null when no free compatible entrance exists, and the next
                // prefab is then tried.
                Room newRoom = ConnectRooms(lastRoom, candidateRoom, compatibleDirections);
                if (newRoom != null)
                {
                    createdRooms_.Add(newRoom);
                    lastRoom = newRoom;
                    // After nRoomsPrefabs successful placements the list is reshuffled.
                    --roomsBeforeShuffling;
                    if (roomsBeforeShuffling == 0)
                    {
                        roomsBeforeShuffling = nRoomsPrefabs;
                        roomPrefabsShuffled.Shuffle();
                        int nextIndex = index + 1;
                        if (nextIndex >= nRoomsPrefabs)
                        {
                            nextIndex = 0;
                        }
                        // Avoid placing the same room again right after reshuffling
                        if (roomPrefabsShuffled[nextIndex] == candidateRoom && nRoomsPrefabs > 1)
                        {
                            // If the random slot is nextIndex itself, it moves one step either way
                            // with wraparound. Example: n 4, nextIndex 3, draw 3, step +1 gives 4,
                            // which wraps to 0.
                            int swapIndex = UnityEngine.Random.Range(0, nRoomsPrefabs);
                            if (swapIndex == nextIndex)
                            {
                                swapIndex += UnityEngine.Random.value > 0.5f ? 1 : -1;
                                if (swapIndex < 0)
                                {
                                    swapIndex = nRoomsPrefabs - 1;
                                }
                                else if (swapIndex >= nRoomsPrefabs)
                                {
                                    swapIndex = 0;
                                }
                            }
                            roomPrefabsShuffled[nextIndex] = roomPrefabsShuffled[swapIndex];
                            roomPrefabsShuffled[swapIndex] = candidateRoom;
                        }
                    }
                    break;
                }

                // A success breaks out of the loop before this point, so frames are yielded only
                // after failed attempts.
                if (Time.realtimeSinceStartup > nextUpdateTime)
                {
                    nextUpdateTime = Time.realtimeSinceStartup + updateInterval;
                    yield return null;
                }
            }
            // Each path room gets transit rooms on its remaining open entrances.
            transitRooms = CreateTransitRoomsFor(lastRoom);
            if (transitRooms.Length > 0)
            {
                lastRoom = transitRooms[0];
                createdTransitRooms_.AddRange(transitRooms);
            }
        }
        
        if(useStartingRooms && startingRoomPrefabs.Length > 0)
        {
            nRoomsPrefabs = startingRoomPrefabs.Length;
            // Starting prefabs are tried from a random offset, wrapping with modulo. The first one
            // that connects ends the path, and these are not filtered by entrance count.
            int indexOffset = UnityEngine.Random.Range(0, nRoomsPrefabs);
            index = 0;
            for (int j = 0; j < nRoomsPrefabs; ++j)
            {
                index = (j + indexOffset) % nRoomsPrefabs;
                candidateRoom = startingRoomPrefabs[index];
                Directions compatibleDirections = CompatibleDirections(lastRoom, candidateRoom);
                Room newRoom = ConnectRooms(lastRoom, candidateRoom, compatibleDirections);
                if (newRoom != null)
                {
                    createdRooms_.Add(newRoom);
                    lastRoom = newRoom;
                    break;
                }

                if (Time.realtimeSinceStartup > nextUpdateTime)
                {
                    nextUpdateTime = Time.realtimeSinceStartup + updateInterval;
                    yield return null;
                }
            }
        }
        // The last room of the path, which is the starting room when one was placed, is always a
        // candidate.
        initialCandidates.Add(lastRoom);
    }

    protected IEnumerator BranchPath(List<Room> createdRooms_, List<Room> initialCandidates)
    {
        Room lastRoom = null;
        int nRoomsPrefabs = roomPrefabs.Length;
        roomsOpen = createdRooms_.Count;
        // i is not reset between passes, so each pass resumes where the last stopped and reaches
        // the rooms appended since then.
        iter = 0;
        int i = 0;

        do
        {
            iter++;
            if (iter > maxIter)
            {
                break;
            }
            // Counted afresh each pass, then lowered for closed rooms and raised for new rooms
            // that are still open.
            roomsOpen = createdRooms_.Count;
            // Iterate on the rooms created, trying to branch from each one
            int otherIter = 0;
            int initialCreatedRooms = createdRooms_.Count;
            for (; i < initialCreatedRooms; ++i)
            {
                otherIter++;
                // Caps one pass at 18 rooms, so long lists spread over several passes within
                // maxIter.
                if (otherIter > 18)
                {
                    break;
                }
                lastRoom = createdRooms_[i];
                if(lastRoom.branchDeepness == numberOfRooms)
                {
                    // Branch rooms at full depth become extra initial candidates, without
                    // duplicates.
                    if (!initialCandidates.Contains(lastRoom))
                        initialCandidates.Add(lastRoom);
                }
                if (lastRoom.DirectionsOpened() == Directions.None)
                {
                    --roomsOpen;
                    continue;
                }
                // Example: factor 0.5, decrease 0.25: depth 1 gives 0.25 and depth 2 gives 0. A
                // draw above the probability accepts only prefabs with at most one entrance, which
                // closes the branch.
                float branchProbability = branchingFactor - lastRoom.branchDeepness* branchingDecreasePerBranch;

                int index = UnityEngine.Random.Range(0, nRoomsPrefabs);
                float branchingValue = UnityEngine.Random.value;
                int j = 0;
                for (j = 0; j < nRoomsPrefabs; ++j)
                {
                    ++index;
                    if (index >= nRoomsPrefabs)
                    {
                        index = 0;
                    }
                    Room candidateRoom = roomPrefabs[index];
                    if (branchingValue > branchProbability && candidateRoom.NumberOfEntrances() > 1)
                    {
                        continue;
                    }
                    Directions compatibleDirections = CompatibleDirections(lastRoom, candidateRoom);
                    Room newRoom = ConnectRooms(lastRoom, candidateRoom, compatibleDirections);
                    if (newRoom != null)
                    {
                        createdRooms_.Add(newRoom);
                        lastRoom = newRoom;
                        // Only a new room that still has open directions adds to the open count.
                        if (lastRoom.DirectionsOpened() != Directions.None)
                        {
                            ++roomsOpen;
                        }
                        break;
                    }
                    else if (lastRoom.DirectionsOpened() == Directions.None)
                    {                        
                        break;
                    }

                    if (Time.realtimeSinceStartup > nextUpdateTime)
                    {
                        nextUpdateTime = Time.realtimeSinceStartup + updateInterval;
                        yield return null;
                    }
                }
                // j reaches the count only when every prefab was tried without a break.
                if (j == nRoomsPrefabs)
                {
                    // Couldn't find a match for this room; moving on
                    Debug.Log("No room found with r value = " + branchingValue + " / " + 
                        branchProbability + " for room " + lastRoom + " directions = " + lastRoom.DirectionsOpened());
                }
            }
        }
        while (roomsOpen > 0);
    }

    protected Room CreateRoom(Room prefab)
    {
        // A null prefab gives null instead of an instance.
        if(prefab == null)
        {
            return null;
        }
        GameObject instance = GameObjectUtils.Instantiate(prefab.gameObject, true, null);
        Room room = instance.GetComponent<Room>();
        return room;
    }

    protected Room[] CreateTransitRoomsFor(Room room)
    {
        if (room == null)
        {
            return new Room[0];
        }
        List<Room> createdRooms = new List<Room>(1);
        int nTransitPrefabs = transitRoomPrefabs.Length;
        // The search for an open entrance resumes from the last index, so entrances before it are
        // not scanned again.
        int lastEntranceIndex = 0;
        // Loops until every open entrance has a transit room, or is closed when none fits.
        while (!room.DirectionsOpened().AreEqual(Directions.None))
        {
            RoomEntrance roomEntrance = null;
            int entranceIndex = lastEntranceIndex;
            for(; entranceIndex < room.NumberOfEntrances(); ++entranceIndex)
            {
                roomEntrance = room.entrances[entranceIndex];
                if(room.EntranceIsOpen(roomEntrance))
                {
                    break;
                }
            }
            lastEntranceIndex = entranceIndex;
            // Transit prefabs are tried from a random start, wrapping to 0.
            int index = UnityEngine.Random.Range(0, nTransitPrefabs);
            Room newRoom = null;
            for (int i = 0; i < nTransitPrefabs; ++i, ++index)
            {
                if (index >= nTransitPrefabs)
                {
                    index = 0;
                }
                Room candidateRoom = transitRoomPrefabs[index];
                // Transit rooms must have exactly two entrances.
                if(candidateRoom.NumberOfEntrances() != 2)
                {
                    continue;
                }
                Directions compatibleDirections = CompatibleDirections(room, candidateRoom);
                newRoom = ConnectRooms(room, candidateRoom, compatibleDirections);
                if (newRoom != null)
                {
                    newRoom.branchDeepness--; // The "previous" room in real terms is the transit room
                    createdRooms.Add(newRoom);
                    break;
                }
            }
            // When no transit prefab fits, the open entrance found is closed, so the outer loop
            // still makes progress.
            if (newRoom == null)
            {
                room.CloseEntrance(roomEntrance);
            }
        }
        return createdRooms.ToArray();
    }

    protected Directions CompatibleDirections(Room r1, Room r2)
    {
        Directions allDirections = Directions.Left | Directions.Up | Directions.Right | Directions.Down;
        // The directions r1 has not yet connected, limited to the four directions.
        Directions r1Directions = allDirections & r1.directionsConnected.GetComplementary();
        Directions r2Directions = Directions.None;
        for (int i = 0; i < r2.entrances.Length; ++i)
        {
            RoomEntrance entrance = r2.entrances[i];
            // An r2 entrance facing Left meets an r1 entrance facing Right, so each one counts as
            // its opposite. Example: r1 connected Left gives Up|Right|Down; r2 entrances Left and
            // Up give Right|Down; the result is Right|Down.
            r2Directions |= entrance.entrancePosition.GetOpposite();
        }
        return r1Directions & r2Directions;
    }

    protected Room ConnectRooms(Room r1, Room r2Prefab, Directions compatibleDirections)
    {
        int nStartingEntrance = r1.entrances.Length;
        // Entrances are tried in a rotated order starting from a random offset.
        int randomOffset = UnityEngine.Random.Range(0, nStartingEntrance);
        int index = 0;
        RoomEntrance r1Entrance = null;
        for(int i = 0; i < nStartingEntrance; ++i)
        {
            index = (i + randomOffset) % nStartingEntrance;
            RoomEntrance entrance = r1.entrances[index];
            if (compatibleDirections.Contains(entrance.entrancePosition))
            {
                // Early detection of a room overlap
                Vector3 directionVector = entrance.entrancePosition.DirectionToVector();
                // The neighbouring cell is r1's cell plus the direction vector, with world z used
                // as grid y.
                Room colliding = RoomAtCoordinates(r1.x + directionVector.x, r1.y + directionVector.z);
                if ((bool)colliding)
                {
                    // An entrance facing an occupied cell stays closed for later attempts too.
                    r1.CloseEntrance(entrance);
                }
                else
                {
                    r1Entrance = entrance;
                    break;
                }
            }
        }
        if (r1Entrance == null)
        {
            return null;
        }

        // The new room is instantiated only after a usable r1 entrance is found.
        Room r2 = CreateRoom(r2Prefab);
        // This should avoid flickering when the room is placed before transformed
        r2.transform.position = r1.transform.position;
        int nEntrances = r2.entrances.Length;
        randomOffset = UnityEngine.Random.Range(0, nEntrances);
        RoomEntrance r2Entrance = null;
        for(int i = 0; i < nEntrances; ++i)
        {
            index = (i + randomOffset) % nEntrances;
            RoomEntrance entrance = r2.entrances[index];
            // r2's entrance must face opposite to r1's entrance.
            if(r1Entrance.entrancePosition.AreEqual(entrance.entrancePosition.GetOpposite()))
            {
                r2.CloseEntrance(r2Entrance);
                r2Entrance = entrance;
                break;
            }
        }
        if(r2Entrance == null)
        {
            // Couldn't connect
            if(r2 != null)
            {
                Destroy(r2.gameObject);
            }
            return null;
        }
        // Two new openings
        r1.directionsConnected |= r1Entrance.entrancePosition;
        // The r2 entrance used for the joint is closed so it is not offered again.
        r2.CloseEntrance(r2Entrance);
        // With r2 at r1's position, subtracting the local-space difference moves r2's connect
        // point onto r1's when both transforms share rotation and scale.
        Vector3 localPosition = r1.transform.InverseTransformPoint(r1Entrance.connectPosition);
        Vector3 other_localPosition = r2.transform.InverseTransformPoint(r2Entrance.connectPosition);
        Vector3 diff_local = other_localPosition - localPosition;
        r2.transform.position -= diff_local;
        r2.branchDeepness = r1.branchDeepness + 1;
        Vector3 cellOffset = r1Entrance.entrancePosition.DirectionToVector();
        // The direction vector is cast to int, so the cell steps by its truncated x and z
        // components.
        r2.x = r1.x + (int)cellOffset.x;
        r2.y = r1.y + (int)cellOffset.z;
        // Does not overwrite a cell that is already occupied.
        PlaceRoomAtCoordinates(r2, r2.x, r2.y);
        // Each side records the link together with its own entrance.
        r1.neighbours.Add(new Room.RoomNeighbour(r1, r2, r1Entrance));
        r2.neighbours.Add(new Room.RoomNeighbour(r2, r1, r2Entrance));
        return r2;
    }

    public void RemoveCreatedRooms()
    {
        for(int i = 0; i < createdRooms.Length; ++i)
        {
            Room room = createdRooms[i];
            if(room == null)
            {
                return;
            }
            Destroy(room.gameObject);
        }
        // Clears the occupancy grid so the next layout starts empty.
        coordinatesToRooms.Clear();
        for (int i = 0; i < createdTransitRooms.Length; ++i)
        {
            Room room = createdTransitRooms[i];
            if (room == null)
            {
                return;
            }
            Destroy(room.gameObject);
        }
        coordinatesToRooms.Clear();
    }

    protected bool AreCoordinatesUsed(int x, int y)
    {
        if(coordinatesToRooms.ContainsKey(x))
        {
            Dictionary<int, Room> dict = coordinatesToRooms[x];
            return dict.ContainsKey(y);
        }
        return false;
    }

    protected bool AreCoordinatesUsed(float x, float y)
    {
        // The cast truncates toward zero. Example: (-0.7, 1.9) checks cell (0, 1).
        return AreCoordinatesUsed((int)x, (int)y);
    }

    protected Room RoomAtCoordinates(int x, int y)
    {
        if(coordinatesToRooms.ContainsKey(x))
        {
            Dictionary<int, Room> dict = coordinatesToRooms[x];
            if(dict.ContainsKey(y))
            {
                return dict[y];
            }
        }
        return null;
    }

    protected Room RoomAtCoordinates(float x, float y)
    {
        return RoomAtCoordinates((int)x, (int)y);
    }

    protected bool PlaceRoomAtCoordinates(Room room, int x, int y)
    {
        if(room == null)
        {
            return false;
        }
        Dictionary<int, Room> dict;
         // Creates the inner dictionary the first time an x column is used.
         if(coordinatesToRooms.ContainsKey(x))
        {
            dict = coordinatesToRooms[x];
            if (dict.ContainsKey(y))
            {
                // An occupied cell keeps its existing room and returns false.
                return false;
            }
        }
         else
        {
            dict = new Dictionary<int, Room>();
            coordinatesToRooms.Add(x, dict);
        }
        dict.Add(y, room);
        coordinatesToRooms[x] = dict;
        return true;
    }

    public override float GetProgress()
    {
        return progress;
    }

    public override int RoomsInMainPath()
    {
        return mainPathRooms.Length;
    }
}

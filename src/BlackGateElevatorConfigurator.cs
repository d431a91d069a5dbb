/*
 * Builds an elevator route through a generated level once its RoomRandomBuilder has finished. It
 * places one stop per created room and instantiates the elevator prefab on those stops. Whenever
 * the elevator halts, it activates the room for that floor. Each time the waves activator reports
 * that waves ended, it unlocks the elevator. The stops array and roomsWithStops are filled in
 * opposite orders, and RoomForElevatorStop converts a floor index between them.
 */
using System.Collections.Generic;
using UnityEngine;
using GARNOVO;

public class BlackGateElevatorConfigurator : MonoBehaviour
{
    [SerializeField]
    public RoomRandomBuilder builder;

    [SerializeField]
    protected ElevatorIndustrial elevatorPrefab;

    [SerializeField]
    protected SendWaveOnRoomActivated wavesActivator;

    protected ElevatorIndustrial elevator;

    protected GameObject stopsParent;

    protected List<Room> roomsWithStops = new List<Room>();

    

    // Use this for initialization
    void Start()
    {
        if (builder == null)
        {
            return;
        }

        // If the builder has already finished, the handler runs right away instead of waiting for
        // endListeners.
        if(builder.progress >= 1)
        {
            OnLevelBuilt(builder);
        }else
        {
            builder.endListeners += OnLevelBuilt;
        }
        
    }

    protected void OnDestroy()
    {
        if(builder != null)
        {
            builder.endListeners -= OnLevelBuilt;
        }

        if(wavesActivator != null)
        {
            wavesActivator.waveEndedListeners -= OnWaveEnded;
        }

        if(elevator != null)
        {
            elevator.moveListeners -= OnElevatorStopped;
        }
    }

	public void OnLevelBuilt(RoomRandomBuilder builder)
    {
        stopsParent = new GameObject("StopsParent");

        if(elevatorPrefab == null)
        {
            return;
        }

        elevator = GameObjectUtils.Instantiate<ElevatorIndustrial>(elevatorPrefab.gameObject);
        if(elevator == null)
        {
            return;
        }

        Room room = builder.initialRoom;
        if(room == null)
        {
            return;
        }

        Room.RoomNeighbour otherNeightbourg = null;
        List<Room.RoomNeighbour> neighbours = room.neighbours;

        Room[] rooms = builder.createdRooms;
        Transform[] stops = new Transform[builder.createdRooms.Length];

        int roomsAmount = rooms.Length;


        HashSet<Room> otherListedRooms = new HashSet<Room>();

        // Initial room
        room = rooms[0];

        // The first created room takes the last slot of stops. Its stop sits at its first
        // auxiliarPlaceholders entry, or at the room's own position when it has none.
        GameObject stop = new GameObject("Stop");
        stop.transform.parent = stopsParent.transform;
        if (room.auxiliarPlaceholders.Length > 0)
        {
            stop.transform.position = room.auxiliarPlaceholders[0].position;
        }
        else
        {
            stop.transform.position = room.transform.position;
        }
        stops[roomsAmount - 1] = stop.transform;

        for(int i = 1; i<roomsAmount; i++)
        {
            room = rooms[i];

            neighbours = room.neighbours;
            // Takes the first neighbour link leading to a room not yet claimed by an earlier room,
            // and that link's world position becomes this room's stop.
            for (int j = 0, n = neighbours.Count; j < n; j++)
            {
                otherNeightbourg = neighbours[j];
                if (otherNeightbourg.other != room && otherNeightbourg.other != null)
                {
                    if (otherListedRooms.Contains(otherNeightbourg.other) == false)
                    {
                        otherListedRooms.Add(otherNeightbourg.other);
                        break;
                    }
                }
            }

            stop = new GameObject("Stop");
            stop.transform.parent = stopsParent.transform;
            stop.transform.position = otherNeightbourg.WorldPosition();
            // Rooms fill stops from the end backwards: with 4 rooms, room 1 takes slot 2, room 2
            // slot 1 and room 3 slot 0, while room 0 already holds slot 3.
            stops[roomsAmount - i - 1] = stop.transform;

            roomsWithStops.Add(room);
        }

        if (wavesActivator != null)
        {
            wavesActivator.waveEndedListeners += OnWaveEnded;
        }

        elevator.stops = stops;
        // The elevator starts at slot 0, the stop of the last created room.
        elevator.transform.position = stops[0].position;
        elevator.moveListeners += OnElevatorStopped;

    }

    /// <summary>
    /// Only a halt (moving false) activates a room.
    /// </summary>
    private void OnElevatorStopped(Elevator elevator, bool moving)
    {
        if (moving)
        {
            return;
        }

        Room room = RoomForElevatorStop(elevator.currentFloor);
        if (room != null)
        {
            room.activated = true;
        }
    }

    protected Room RoomForElevatorStop(int stopIndex)
    {
        if(stopIndex >= roomsWithStops.Count)
        {
            return null;
        }

        // Floor k maps to roomsWithStops[Count - k - 1], mirroring the stops order: with 4 rooms,
        // floor 0 gives room 3 and floor 2 gives room 1, and floor 3, the first room's stop, gives
        // null because that room is not in the list.
        return roomsWithStops[roomsWithStops.Count - stopIndex - 1];
    }

    protected void OnWaveEnded()
    {
        if(elevator != null)
        {
            elevator.Unlock();
        }
    }
}

/*
 * Keeps a static registry from room instance ID to the spawners linked to that room, and creates
 * troops told which room they belong to. Awake registers the spawner under its serialized room,
 * SetRoom moves it between lists, and OnDestroy removes it. When OnLevelStarted runs, a troop is
 * created unless createOnLevelStarted is off. That troop uses a code queued once with
 * QueueCodeForTroop, or any troop otherwise, and any IRoomModifier on it receives the room.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns a single troop (mainly a boss) inside its particular room
/// </summary>
public class RoomTroopSpawner : TroopSpawner
{
    [Tooltip("Room to link to the boss")]
    [SerializeField]
    protected Room room;
    [SerializeField]
    protected bool createOnLevelStarted = true;
    /// <summary>
    /// All the spawners of an specific room, since there might be more than one at a time
    /// </summary>
    protected static Dictionary<int, List<RoomTroopSpawner>> spawners = new Dictionary<int, List<RoomTroopSpawner>>();

    /// <summary>
    /// int.MinValue marks a spawner never registered, so Awake still registers it even though the
    /// room field already matches.
    /// </summary>
    private int roomInstanceID = int.MinValue;
    /// <summary>
    /// -1 means no code is queued; CreateBoss consumes a queued code even when creation fails.
    /// </summary>
    private int nextTroopCode = -1;

    /// <summary>
    /// Returns all the room's spawners
    /// </summary>
    public static List<RoomTroopSpawner> SpawnersPerRoom(Room room)
    {
        // Returns null for a null room and for a room that has no list.
        if (room == null) return null;

        List<RoomTroopSpawner> list;
        spawners.TryGetValue(room.GetInstanceID(), out list);
        return list;
    }

    protected void Awake()
    {
        SetRoom(room);
    }

    protected override void OnDestroy()
    {
        RemoveFromPreviousRoom();
        base.OnDestroy();
    }

    protected override void OnLevelStarted()
    {
        base.OnLevelStarted();
        if (createOnLevelStarted) CreateBoss();
    }

    public Troop CreateBoss(bool initialized = true)
    {
        Troop createdTroop = nextTroopCode != -1 ? CreateTroopWithCode(nextTroopCode, initialized) : CreateAnyTroop(initialized);
        nextTroopCode = -1;
        // Returns null when no troop was created.
        if (createdTroop == null) return null;

        var roomModifier = createdTroop.GetComponent<IRoomModifier>();
        if (roomModifier != null) {
            roomModifier.SetRoom(room);
        }
        return createdTroop;
    }

    public Troop CreateBossWithCode(int code_, bool initialized = true)
    {
        // Leaves any queued code untouched.
        Troop createdTroop = CreateTroopWithCode(code_, initialized);
        if (createdTroop == null) return null;
        var roomModifier = createdTroop.GetComponent<IRoomModifier>();
        if (roomModifier != null) {
            roomModifier.SetRoom(room);
        }
        return createdTroop;
    }

    public void QueueCodeForTroop(int code_)
    {
        nextTroopCode = code_;
    }

    public void SetRoom(Room room_)
    {
        // Returns early only when already registered under this same room.
        if (room == room_ && roomInstanceID != int.MinValue) return;

        RemoveFromPreviousRoom();

        room = room_;
        if (room != null) {
            roomInstanceID = room.GetInstanceID();
            if (spawners.ContainsKey(roomInstanceID)) {
                spawners[roomInstanceID].Add(this);
            } else {
                spawners[roomInstanceID] = new List<RoomTroopSpawner>(1) { this };
            }
        }
    }

    protected void RemoveFromPreviousRoom()
    {
        // An emptied list stays in the dictionary, so SpawnersPerRoom can return an empty list.
        if (spawners.ContainsKey(roomInstanceID)) {
            var list = spawners[roomInstanceID];
            if (list.Contains(this)) {
                list.Remove(this);
                spawners[roomInstanceID] = list;
            }
        }
    }
}

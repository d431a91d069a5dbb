/*
 * Runs enemy waves room by room in a generated level. After the level is built, it takes over
 * every room without a boss spawner, turning off that room's own spawning on player detection and
 * listening for its activation. Each activation hands the room's spawners to the waves manager and
 * starts a number of waves that grows with each activated room. wavesPending counts the waves
 * still owed, and when it reaches zero, waveEndedListeners and waveEndedEvent fire.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

public class SendWaveOnRoomActivated : MonoBehaviour {

    public delegate void WavesEvent();

    [SerializeField]
    protected RoomRandomBuilder builder;

    [SerializeField]
    protected IncrementalWavesManager wavesManager;
    [SerializeField]
    protected int initialWavesPerRoom = 1;
    [SerializeField]
    protected int additionalWavesPerRoom = 1;
    [SerializeField]
    protected bool skipRoomWithBoss = true;

    protected int currentRoom = 0;

    public WavesEvent waveStartedListeners;

    public WavesEvent waveEndedListeners;

    [SerializeField]
    protected UnityEvent waveEndedEvent;

    protected int wavesPending;

    protected List<Room> roomList = new List<Room>();


    void Start () {
        // With no builder, OnLevelBuilt is called right away and scans every Room object in the
        // scene instead.
        if(builder == null || builder.progress >= 1)
        {
            OnLevelBuilt(builder);
        }else
        {
            builder.endListeners += OnLevelBuilt;
        }

        if(wavesManager != null)
        {
            wavesManager.waveLowListeners += OnWaveLow;
            wavesManager.waveKilledListeners += OnWaveEnded;
        }
	}

    protected void OnDestroy()
    {
        if(wavesManager != null)
        {
            wavesManager.waveLowListeners -= OnWaveLow;
            wavesManager.waveKilledListeners -= OnWaveEnded;
        }

        if (builder != null)
        {
            builder.endListeners -= OnLevelBuilt;
        }

        for(int i = 0; i<roomList.Count; i++)
        {
            Room room = roomList[i];
            if (room == null)
            {
                return;
            }

            room.activatedListeners -= OnRoomActivated;   
        }
    }

    protected void OnLevelBuilt(RoomRandomBuilder builder)
    {
        Room[] rooms = null;

        if(builder == null)
        {
            rooms = GameObject.FindObjectsOfType<Room>();
        }
        else
        {
            rooms = builder.createdRooms;
        }
        int roomsAmount = rooms.Length;

        for (int i = 0; i < roomsAmount; i++)
        {
            Room room = rooms[i];
            if (room == null || room.bossSpawner != null)
            {
                continue;
            }

            roomList.Add(room);
            room.spawnEnemiesOnPlayerDetected = false;
            room.activatedListeners += OnRoomActivated;
        }
    }
    

    protected void OnRoomActivated(Room room)
    {
        if(wavesManager == null || room == null)
        {
            return;
        }

        List<RoomTroopSpawner> spawners = RoomTroopSpawner.SpawnersPerRoom(room);

        if(spawners == null || spawners.Count == 0)
        {
            // A room with no spawners is skipped and does not advance currentRoom.
            return;
        }

        wavesManager.troopsSpawners = spawners.ToArray();
        // With the defaults of 1 and 1, the first room with spawners gets 1 wave, the second 2 and
        // the third 3.
        wavesPending = initialWavesPerRoom + currentRoom * additionalWavesPerRoom ;
        currentRoom++;
        if (wavesPending == 0)
        {
            // With zero waves, the room ends at once: OnWaveEnded decrements to 0 and fires the end event.
            wavesPending = 1;
            OnWaveEnded(wavesManager);
        }else
        {
            wavesManager.SendNextWave();
        }
    }

    protected void OnWaveLow(WavesManager manager)
    {
        // When a wave runs low and more than one wave is still owed, the next wave is sent early
        // and counted off here; the last owed wave is left for OnWaveEnded to count.
        if (wavesPending == 1)
        {
            return;
        }
        wavesPending--;
        wavesManager.SendNextWave();
    }

    protected void OnWaveEnded(WavesManager manager)
    {
        // For example, 2 pending becomes 1 and the next wave is sent, while 1 becomes 0 and ends
        // the room's sequence.
        wavesPending--;
        if (wavesPending == 0)
        {
            if(waveEndedListeners != null)
            {
                waveEndedListeners();
            }

            waveEndedEvent.Invoke();

        }else
        {
            wavesManager.SendNextWave();
        }
    }
}

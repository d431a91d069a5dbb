/*
 * Opens a set of doors once the level's goal result arrives. It also serves as a nested-prefab
 * proxy, so doors that spawn later are added to the set. A door that arrives after the end opens
 * at once; before the end, `lockOnStart` keeps it closed and unopenable.
 */
using System.Collections.Generic;
using UnityEngine;

public class OpenDoorOnLevelEnded : MonoBehaviour, GARNOVO.NestedPrefabProxyInterface
{
    [SerializeField]
    protected bool lockOnStart = false;
    protected bool shouldOpenDoors = false;
    [SerializeField]
    protected List<Door> doors = new List<Door>(0);

    private void Start()
    {
        LevelManager levelManager = LevelManager.instance;
        if (levelManager == null)
            return;

        // If the level has already ended, the doors open right away instead of waiting for the
        // event.
        if (levelManager.isEnded)
            OnLevelEnded(null);
        else
            levelManager.goalResultListeners += OnLevelEnded;
    }

    private void OnDestroy()
    {
        if(LevelManager.instanceAvailable)
        {
            LevelManager levelManager = LevelManager.instance;
            levelManager.goalResultListeners -= OnLevelEnded;
        }
    }

    protected void OpenDoor(Door door)
    {
        if (door == null)
            return;

        door.canBeOpened = true;
        door.OpenDoor();
        // Only the `Door` component is destroyed, after it opens; the game object stays.
        Object.Destroy(door);
    }

    protected void OnLevelEnded(LevelManager levelManager, LevelManager.CompletionType completionType = LevelManager.CompletionType.SUCCESS)
    {
        // Set before opening so that doors arriving later through `OnPrefabInstantiated` open
        // immediately.
        shouldOpenDoors = true;
        for(int i = 0; i < doors.Count; i++)
        {
            OpenDoor(doors[i]);
        }
    }

    public void OnPrefabInstantiated(GameObject proxyObject, GameObject gameObject)
    {
        Door door = gameObject.GetComponent<Door>();
        if (door == null)
            return;

        if (shouldOpenDoors)
        {
            OpenDoor(door);
        }
        else if (lockOnStart)
        {
            door.canBeOpened = false;
            door.CloseDoor();
        }

        // A door already in the list is not added twice.
        if (doors.Contains(door))
            return;

        doors.Add(door);
        
    }
}

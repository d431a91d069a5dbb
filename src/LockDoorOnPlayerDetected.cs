/*
 * Sets a door's openable flag from a player detector and can open the door at setup.
 * OnPrefabInstantiated takes the Door from the spawned object. It sets canBeOpened to the opposite
 * of unlockInsted while the detector holds no players, and to unlockInsted otherwise. It then
 * opens the door if startOpened is set. Start and OnDestroy add and remove the OnPlayerDetected
 * callback. With oneTimeOnly, the first detection destroys this component, which also runs
 * OnDestroy and unsubscribes.
 */
using UnityEngine;
using Pathfinding;
using Holoville.HOTween;

public class LockDoorOnPlayerDetected : MonoBehaviour, GARNOVO.NestedPrefabProxyInterface
{
    [SerializeField]
    protected Door door = null;

    [SerializeField]
    protected PlayerDetector detector = null;

    [SerializeField]
    protected bool startOpened = false;

    [SerializeField]
    protected bool unlockInsted = true;

    [SerializeField]
    protected bool oneTimeOnly = true;

    // Use this for initialization
    void Start ()
    {
        if (detector != null)
        {
            detector.listeners += OnPlayerDetected;
        }  
    }

    void OnDestroy()
    {
        if (detector != null)
        {
             detector.listeners -= OnPlayerDetected;
        }
    }

    void OnPlayerDetected(PlayerDetector detector)
    {
        if (door == null || !detector.arePlayersDetected)
        {
            return;
        }

        // Detection always sets unlockInsted. The setup below starts from its opposite while
        // no players are inside yet.
        door.canBeOpened = unlockInsted;

        if (oneTimeOnly)
        {
            Destroy(this);
        }
    }

    public void OnPrefabInstantiated(GameObject proxyObject, GameObject gameObject)
    {
        // A door already set in the inspector skips the whole setup, including startOpened.
        if (door != null)
        {
            return;
        }

        door = gameObject.GetComponent<Door>();
        if (door == null)
        {
            return;
        }


        if (detector != null && !detector.PlayersInside())
        {
            door.canBeOpened = !unlockInsted;
        }
        else
        {
            door.canBeOpened = unlockInsted;
        }

        if (startOpened)
        {
            door.OpenDoor();
        }
    }
}

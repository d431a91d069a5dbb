/*
 * A carryable item that a player picks up and then uses on a BombDevice to arm it. Every instance
 * registers in a static list. The static lookups find an item either by the player carrying it,
 * through its root transform, or by the bomb it was attached to, through its parent. UseByPlayer
 * parents it to a player, and UseWithDetonator moves it onto a bomb and arms that bomb; each step
 * notifies its listeners. A PlayerDetector drives the two indicator objects.
 */
using System.Collections.Generic;
using UnityEngine;
using GARNOVO.FMODExtensions;

public class BombDetonator : MonoBehaviour, IPlayerInteractable
{
    public delegate void DeviceEvent(BombDetonator device);

    [Tooltip("This is disabled when the device is picked by a player")]
    public GameObject helperUI;
    [Tooltip("Animator for the item to reflect its state")]
    [SerializeField]
    protected Animator animator;

    public DeviceEvent activatedListeners;

    public DeviceEvent pickedListeners;

    [Tooltip("Collider that is used for the player interaction. Disabled when being picked by a player")]
    public new Collider2D collider;

    public PlayerDetector detector;

    /// <summary>
    /// Device to be used
    /// </summary>
    [HideInInspector]
    public BombDevice detonatorArmed;

    /// <summary>
    /// Shared by all instances: entries are added in Awake and removed in OnDestroy, and GetDevices
    /// hands out this same list.
    /// </summary>
    protected static List<BombDetonator> devices = new List<BombDetonator>(8);

    [Tooltip("This object is enabled when the player has the device for the bomb")]
    public GameObject validDeviceObject;
    [Tooltip("This object is enabled when the player detected does not have the bomb device for this bomb")]
    public GameObject noDeviceObject;

    public BombDevice preferredDetonator { get; set; }

    public PlayerActionManager player { get; protected set; }
    
    public static BombDetonator DeviceForPlayer(PlayerActionManager player)
    {
        if(player == null)
        {
            return null;
        }

        Transform triggerer = player.transform;

        for (int i = 0; i < devices.Count; i++)
        {
            BombDetonator device = devices[i];
            // Matching on transform.root means an item counts as carried only while it sits under
            // the player's hierarchy and the player's transform is itself the root.
            if (device != null && device.transform.root == triggerer)
            {
                return device;
            }
        }
        return null;
    }

    public static BombDetonator DeviceForDetonator(BombDevice detonator)
    {
        if (detonator == null)
        {
            return null;
        }

        Transform triggerer = detonator.transform;

        for (int i = 0; i < devices.Count; i++)
        {
            BombDetonator device = devices[i];
            // Only a direct child of the bomb matches, which is how UseWithDetonator attaches the
            // item.
            if (device != null && device.transform.parent == triggerer)
            {
                return device;
            }
        }
        return null;
    }

    public static List<BombDetonator> GetDevices()
    {
        return devices;
    }

    protected void Awake()
    {
        devices.Add(this);
        // Both indicators start hidden until a player is detected.
        if (noDeviceObject)
        {
            noDeviceObject.SetActive(false);
        }
        if (validDeviceObject)
        {
            validDeviceObject.SetActive(false);
        }
    }

    protected void Start()
    {
        if (detector != null)
        {
            detector.listeners += OnPlayerDetected;
        }
    }

    protected void OnEnable()
    {
        // Re-evaluates the indicators on enable, so they match players who are already in range
        // when the object is re-enabled.
        if(detector != null && detector.arePlayersDetected)
        {
            OnPlayerDetected(detector);
        }
    }

    protected void OnDestroy()
    {
        if (devices.Contains(this))
        {
            devices.Remove(this);
        }
        if (detector != null)
        {
            detector.listeners -= OnPlayerDetected;
        }
    }

    public void UseWithDetonator(BombDevice detonator)
    {
        if(detonator == null)
        {
            return;
        }

        // A bomb that already holds an item is left alone, so one bomb takes at most one item.
        if (BombDetonator.DeviceForDetonator(detonator) != null)
        {
            return;
        }
        transform.parent = detonator.transform;
        transform.localPosition = Vector3.zero;
        detonator.ArmBomb();
        // preferredDetonator is set before activatedListeners fire, so listeners can compare it
        // with their own bomb.
        preferredDetonator = detonator;
        if (animator != null)
        {
            animator.SetTrigger(HashedParameters.TR_GENERIC);
        }

        if (activatedListeners != null)
        {
            activatedListeners(this);
        }
    }

    protected void OnPlayerDetected(PlayerDetector detector)
    {
        // A detection with no last player counts as no detection. Otherwise the valid indicator
        // shows when that player already carries an item, and the no-device indicator shows when
        // they carry none.
        bool detected = detector.arePlayersDetected;
        if(detector.lastPlayerDetected == null)
        {
            detected = false;
        }
        PlayerActionManager lastPlayer = detector.lastPlayerDetected;

        BombDetonator device = BombDetonator.DeviceForPlayer(lastPlayer);


        if (noDeviceObject)
            noDeviceObject.SetActive(device == null && detected);
        if (validDeviceObject)
            validDeviceObject.SetActive(device != null && detected);
    }

    public bool UseByPlayer(PlayerActionManager player_)
    {
        // A player carries at most one item; false tells the caller the pickup was refused.
        if (BombDetonator.DeviceForPlayer(player_) != null)
        {
            return false;
        }

        transform.parent = player_.transform;
        transform.localRotation = Quaternion.identity;
        // The item sits one unit above the player's origin, and while carried its pickup collider
        // and helper UI are turned off.
        transform.localPosition = Vector3.up;
        if (animator != null)
        {
            animator.SetTrigger(HashedParameters.TR_LOADED);
        }

        if (helperUI != null)
        {
            helperUI.SetActive(false);
        }

        if (collider != null)
        {
            collider.enabled = false;
        }
        player = player_;

        if (pickedListeners != null)
        {
            pickedListeners(this);
        }

        return true;
    }
}

/*
 * Shows the UI for one bomb. It listens to one BombDevice for arming changes, which drive the
 * animator's operative flag. It also listens to a PlayerDetector, whose detections toggle one of
 * two objects depending on whether the last detected player carries a bomb detonator. The timer
 * label is enabled and disabled together with this component.
 */
using UnityEngine;

public class BombUI : MonoBehaviour {
    [SerializeField]
    protected BombDevice mBombDevice;

    public BombDevice bombDevice {
        get {
            return mBombDevice;
        }
        set {
            // Returning early on the same device keeps it from being subscribed twice; the old
            // device is unsubscribed before the new one is stored.
            if (mBombDevice == value) {
                return;
            }

            if (mBombDevice != null) {
                mBombDevice.armedListeners -= OnBombArmed;
            }

            mBombDevice = value;
            
            if (mBombDevice != null) {
                mBombDevice.armedListeners += OnBombArmed;
            }
        }
    }
    public UILabel timeLabelUI;

    public PlayerDetector detector;

    [Tooltip("This object is enabled when the player has the device for the bomb")]
    public GameObject validDeviceObject;
    [Tooltip("This object is enabled when the player detected does not have the bomb device for this bomb")]
    public GameObject noDeviceObject;
    public Animator animator;

    void Awake() {
        if (noDeviceObject) {
            noDeviceObject.SetActive(false);
        }

        if (validDeviceObject) {
            validDeviceObject.SetActive(false);
        }
    }

    void Start() {
        if (animator == null) {
            animator = GetComponent<Animator>();
        }

        if (detector != null) {
            detector.listeners += OnPlayerDetected;
        }

        // A device assigned in the inspector is stored in the field without passing through the
        // setter, so clearing and reassigning it here is what subscribes OnBombArmed.
        BombDevice aux = bombDevice;
        bombDevice = null;
        bombDevice = aux;
    }

    void OnEnable() {
        if (timeLabelUI != null) {
            timeLabelUI.enabled = true;
        }

        if (detector != null && detector.arePlayersDetected) {
            OnPlayerDetected(detector);
        }

        if (animator != null && bombDevice != null) {
            animator.SetBool(HashedParameters.B_OPERATIVE, bombDevice.armed);
        }
    }

    void OnDisable() {
        if (timeLabelUI != null) {
            timeLabelUI.enabled = false;
        }

        if (animator != null && bombDevice != null) {
            animator.SetBool(HashedParameters.B_OPERATIVE, bombDevice.armed);
        }
    }

    void OnDestroy() {
        // Going through the setter unsubscribes from the device.
        bombDevice = null;

        if (detector != null) {
            detector.listeners -= OnPlayerDetected;
        }
    }

    protected void OnBombArmed(BombDevice detonator) {
        if (animator != null) {
            animator.SetBool(HashedParameters.B_OPERATIVE, detonator.armed);
        }
    }

    protected void OnPlayerDetected(PlayerDetector detector) {
        // no bomb, skip.
        if (bombDevice == null) {
            return;
        }

        // The objects appear only while players are detected and the bomb is still unarmed; once
        // it is armed, both are hidden on the next detection.
        bool arePlayersDetected = detector.arePlayersDetected && !bombDevice.armed;
        if (detector.lastPlayerDetected == null) {
            arePlayersDetected = false;
        }

        // all the detected players with the bomb device?
        PlayerActionManager player = detector.lastPlayerDetected;

        // Only the last detected player is checked, and whether it has a detonator decides between
        // the valid object and the no-device object.
        BombDetonator playerDevice = BombDetonator.DeviceForPlayer(player);

        if (noDeviceObject) {
            noDeviceObject.SetActive(playerDevice == null && arePlayersDetected);
        }
        if (validDeviceObject) {
            validDeviceObject.SetActive(playerDevice != null && arePlayersDetected);
        }
    }
}

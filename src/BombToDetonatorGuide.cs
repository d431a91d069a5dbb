/*
 * Draws a bent guide line from a BombDetonator item to this component's BombDevice until that bomb
 * is armed. Each frame it claims an item if it has none, taking the first registered one that is
 * unclaimed or already claimed for this bomb, and then redraws the line. Claiming means writing
 * this bomb into the item's preferredDetonator. Arming the bomb plays an animation and disables
 * the component, which hides the line.
 */
using System.Collections.Generic;
using UnityEngine;

public class BombToDetonatorGuide : MonoBehaviour {

    [SerializeField]
    protected BombDevice detonator;

    [SerializeField]
    protected LineRenderer lineRenderer;

    [SerializeField]
    protected Animator animator;

    protected BombDetonator mDevice;

    public BombDetonator device
    {
        get
        {
            return mDevice;
        }
        protected set
        {
            // Skipping a repeated value keeps listeners from being added twice; the old item is
            // unsubscribed before the new one is subscribed.
            if(mDevice == value)
            {
                return;
            }
            if(mDevice != null)
            {
                mDevice.activatedListeners -= OnDeviceActivated;
                mDevice.pickedListeners -= OnDevicePicked;
            }
            mDevice = value;
            if (mDevice != null)
            {
                mDevice.activatedListeners += OnDeviceActivated;
                mDevice.pickedListeners += OnDevicePicked;
            }
        }
    }

    [Tooltip("Offset for the starting and ending positions")]
    [SerializeField]
    protected Vector3 offset = new Vector3(0, .5f, 0);

    protected Vector3[] positions = new Vector3[3];

	// Use this for initialization
	void Start () {
        if(detonator != null)
        {
            detonator.armedListeners += OnDetonatorArmed;
        }
	}

    protected void OnDisable()
    {
        if(lineRenderer != null)
        {
            lineRenderer.enabled = false;
        }
    }

    protected void OnDestroy()
    {
        // Going through the property unsubscribes from the current item.
        device = null;

        if (detonator != null)
        {
            detonator.armedListeners -= OnDetonatorArmed;
        }

    }

    // Update is called once per frame
    void Update () {
        if (device == null)
        {
            FetchDevice();
        }
        UpdateLinePositions();
	}

    protected void FetchDevice()
    {
        List<BombDetonator> devices = BombDetonator.GetDevices();
        for(int i = 0; i<devices.Count; i++)
        {
            BombDetonator dev = devices[i];
            if (dev == null)
            {
                continue;
            }
            if (dev.preferredDetonator == null || dev.preferredDetonator == this.detonator)
            {
                UpdateDevice(dev);
                return;
            }
        }
        device = null;

    }

    public void UpdateDevice(BombDetonator device_)
    {
        device = device_;
        if(device != null)
        {
            device.preferredDetonator = detonator;
        }
        UpdateLinePositions();
    }

    protected void UpdateLinePositions()
    {
        if (lineRenderer != null)
        {
            // The line shows only while both ends exist.
            lineRenderer.enabled = !(detonator == null || device == null);
        }

        if (detonator == null || device == null)
        {
            return;
        }

        GetLineVerticesBetweenPoints(device.transform.position + offset, detonator.transform.position + offset, ref positions);
        lineRenderer.SetPositions(positions);
    }

    protected void GetLineVerticesBetweenPoints(Vector3 start, Vector3 end, ref Vector3[] positions)
    {
        positions[0] = start;

        positions[2] = end;

        // The middle vertex makes an elbow whose first segment changes only y and whose second
        // changes only x; for start (0, 0, 0) and end (4, 3, 0) it is (0, 3, 0).
        positions[1] = new Vector3(start.x,  end.y, (start.z + end.z) * 0.5f);
    }

    private void OnDetonatorArmed(BombDevice bomb)
    {
        if (animator != null)
        {
            animator.SetTrigger(HashedParameters.TR_GENERIC);
        }
        enabled = false;
    }

    private void OnDevicePicked(BombDetonator device)
    {
        if (animator != null)
        {
            animator.SetBool(HashedParameters.B_ACTIVE, true);
        }

    }

    private void OnDeviceActivated(BombDetonator device)
    {
        // Returning here means the item was used on this bomb; otherwise it went to another bomb,
        // and a new item is searched for.
        if (device.preferredDetonator == detonator)
        {
            return;
        }
        FetchDevice();
    }
}

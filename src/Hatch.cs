/*
 * A JumpDownArea that opens a door instead of letting colliders pass. The door stays open for
 * timeToClose seconds of InGameTime and closes when the component disables.
 */
using UnityEngine;

public class Hatch : JumpDownArea
{
    #region Variables
    [SerializeField]
    protected bool mGoDown;
    public bool goDown
    {
        get
        {
            return mGoDown;
        }
        set
        {
            // An unchanged value returns early; otherwise canBeCrossed follows goDown, so both
            // checks in JumpDown agree.
            if(mGoDown == value)
            {
                return;
            }
            mGoDown = value;
            canBeCrossed = mGoDown;
        }
    }
    public Door door;
    protected float nextTime;
    public float timeToClose = 0.5f;
    #endregion

    #region JumpDownArea
    public override void JumpDown(Collider2D colliderGoingThrough)
    {
        if(colliderGoingThrough == null || !canBeCrossed || !goDown)
        {
            return;
        }

        if (door != null)
        {
            door.OpenDoor();
        }

        // With timeToClose 0 or less the component disables at once, and if it was enabled,
        // OnDisable closes the door.
        enabled = timeToClose > 0;
        nextTime = InGameTime.time + timeToClose;
    }

    /// <summary>
    /// Left empty so the base class's collision restore does not run.
    /// </summary>
    public override void OnTriggerExit2D(Collider2D other)
    {
    }

    protected void OnDisable()
    {
        //At the moment of disabling and close the door, as the time might not have run out.
        if (door != null)
        {
            door.CloseDoor();
        }
    }
    #endregion
    protected void Update()
    {
        if(InGameTime.time > nextTime)
        {
            // Once the time passes the component disables itself, and OnDisable closes the door.
            enabled = false;
        }
    }
}

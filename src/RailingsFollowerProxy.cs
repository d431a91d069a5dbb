/*
 * Configures the RailingsFollower on an object produced from a nested prefab, through the
 * NestedPrefabProxyInterface callback OnPrefabInstantiated. It assigns the railings and movement
 * flags, overrides speed, acceleration and idle time only when those fields are zero or more, sets
 * the object's active state and can remove this proxy component afterward. ActivateFollower lets
 * scripts turn on a follower that was left inactive.
 */
using UnityEngine;

using GARNOVO;

// Processor for nested prefabs that instantiates a RailingsFollower
public class RailingsFollowerProxy : MonoBehaviour, NestedPrefabProxyInterface
{
    // Parameters
    [Tooltip("Railings that the instanced follower must follow")]
    [SerializeField]
    protected Railings railings;
    [Tooltip("Should go back to the starting position when it reaches the end?")]
    [SerializeField]
    protected bool jumpToStartOnEnd = false;
    [Tooltip("Should \"arrive\" at each stop, or make the whole path continuously (true)?")]
    [SerializeField]
    protected bool continuousMovement = false;

    [Header("Instanced railings replaced attributes")]
    [Tooltip("Leave to -1 to avoid modifying it")]
    [SerializeField]
    protected float speed = -1.0f;
    [Tooltip("Leave to -1 to avoid modifying it")]
    [SerializeField]
    protected float acceleration = -1.0f;
    [Tooltip("Leave to -1 to avoid modifying it")]
    [SerializeField]
    protected float idleTimeAtStops = -1.0f;
    /// <summary>
    /// When false, the follower's object stays inactive until ActivateFollower is called.
    /// </summary>
    [SerializeField]
    protected bool startActivacted = true;
    [SerializeField]
    protected bool destroyWhenDone = true;

    // State
    public RailingsFollower railingsFollower { get; protected set; }

    // Methods
    public void OnPrefabInstantiated(GameObject proxyObject, GameObject gameObject_)
    {
        railingsFollower = gameObject_.GetComponent<RailingsFollower>();
        // Objects without a RailingsFollower are left untouched, and railingsFollower stays null,
        // so ActivateFollower then does nothing.
        if (railingsFollower == null) return;

        // Set attributes
        railingsFollower.railings = this.railings;

        // Any negative value, not just -1, keeps the follower's own setting, while 0 is applied as
        // a real value; the same holds for the two checks below.
        if (speed >= 0)
        {
            railingsFollower.speed = this.speed;
        }

        if (acceleration >= 0)
        {
            railingsFollower.acceleration = this.acceleration;
        }

        if (idleTimeAtStops >= 0)
        {
            railingsFollower.idleTimeAtStops = this.idleTimeAtStops;
        }

        // Unlike the numeric fields, these flags are always copied.
        railingsFollower.jumpToStartOnEnd = this.jumpToStartOnEnd;
        railingsFollower.continuousMovement = this.continuousMovement;

        // Activate if needed
        railingsFollower.gameObject.SetActive(startActivacted);

        // Destroy if needed
        if (destroyWhenDone)
        {
            // Removes only this component, not the GameObject, so ActivateFollower is usable only
            // when destroyWhenDone is false.
            Destroy(this);
        }
    }

    // For scripting
    public void ActivateFollower()
    {
        if (railingsFollower == null) return;

        railingsFollower.gameObject.SetActive(true);
    }
}

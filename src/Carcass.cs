/*
 * Tracks one carcass's run along railings and reports how it ends. Initialize moves it from Limbo
 * to Alive, starts its follower from the start of the given railings and notifies
 * createdListeners. The end-reached and death handlers are subscribed in OnEnable. When either
 * fires, endListeners receive Missed or Dead, and then the state returns to Limbo so Initialize
 * can run again.
 */
using GARNOVO;
using GARNOVO.FMODExtensions;
using FMODUnity;
using UnityEngine;

public class Carcass : MonoBehaviour
{
    public delegate void CarcassCreatedEvent(Carcass carcass);
    /// <summary>
    /// Static, so it is shared by all carcasses: subscribers hear every carcass that gets
    /// initialized.
    /// </summary>
    public static CarcassCreatedEvent createdListeners;

    public delegate void CarcassEndEvent(Carcass carcass, State state);
    public CarcassEndEvent endListeners;

    [SerializeField]
    protected Damageable damageable;
    [SerializeField]
    protected RailingsFollower follower;
    [SerializeField]
    protected Collider2D colliderToDeactivateOnDeath;

    public Damageable carcassDamageable
    {
        get
        {
            return damageable;
        }
    }

    public State state
    {
        get; protected set;
    }

    public Type carcassType;

    public enum State
    {
        Limbo,
        Alive,
        Missed,
        Dead
    }

    public enum Type
    {
        Regular,
        Infested
    }

    protected void OnEnable()
    {
        if(follower != null)
        {
            follower.endReachedListeners += OnEndReached;
        }
        if(damageable != null)
        {
            damageable.listeners += OnEntityDead;
        }
        // Re-enabling here undoes the deactivation done at death, so a carcass that is enabled
        // again can be hit again.
        if(colliderToDeactivateOnDeath != null)
        {
            colliderToDeactivateOnDeath.enabled = true;
        }
    }

    protected void OnDisable()
    {
        if (follower != null)
        {
            follower.endReachedListeners -= OnEndReached;
        }
        if (damageable != null)
        {
            damageable.listeners -= OnEntityDead;
        }
    }

    public void Initialize(Railings railings)
    {
        // Repeated calls do nothing until an end handler has put the carcass back in Limbo.
        if(state != State.Limbo)
        {
            return;
        }
        state = State.Alive;
        if(damageable != null)
        {
            damageable.Initialize(false);
        }
        if(follower != null)
        {
            follower.railings = railings;
            follower.MoveToStart(false);
            follower.shouldStopAtEnd = true;
            follower.enabled = true;
        }
        if (createdListeners != null)
        {
            createdListeners(this);
        }
    }

    protected void OnEndReached(RailingsFollower follower)
    {
        if(follower != null)
        {
            follower.enabled = false;
        }
        // Stops a carcass whose state is Dead from also being reported as Missed.
        if(state != State.Dead)
        {
            state = State.Missed;
            if (endListeners != null)
            {
                endListeners(this, state);
            }
            // Resetting after the listeners run lets them read the end state from the state
            // property as well as the argument.
            state = State.Limbo;
        }
    }

    protected void OnEntityDead(Damageable damaged)
    {
        state = State.Dead;
        if(colliderToDeactivateOnDeath!= null)
        {
            colliderToDeactivateOnDeath.enabled = false;
        }
        if (endListeners != null)
        {
            endListeners(this, state);
        }
        // Listeners see Dead while they run; afterwards the carcass is ready for another
        // Initialize.
        state = State.Limbo;
    }
}

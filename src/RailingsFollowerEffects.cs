/*
 * Adds sound, screen shake and particle streaks to a RailingsFollower by subscribing to its move,
 * stop and end events in Start and unsubscribing in OnDestroy. The moving sound follows isMoving
 * at each state change, and its position is updated every frame while it plays; disabling the
 * component stops all three sounds. Stops at inner points of the path also get a shake scaled by
 * the follower's speed fraction and a pooled particle streak along the follower's direction.
 */
using UnityEngine;

// Takes care of provisional automatic movement animations, and other visual effects for the RailingsFollower
public class RailingsFollowerEffects : MonoBehaviour
{
    [SerializeField]
    protected RailingsFollower railingsFollower;
    [SerializeField]
    protected Animator animator;

    [Tooltip("Perform shake when it hit an stop. Set to <= 0.0f to deactivate")]
    [SerializeField]
    protected float shakeIntensity = 0.0f;

    [SerializeField]
    protected GARNOVO.FMODExtensions.FMODEventWrapper stopReachedEvent;
    [SerializeField]
    protected GARNOVO.FMODExtensions.FMODEventWrapper endReachedEvent;
    [SerializeField]
    protected GARNOVO.FMODExtensions.FMODEventWrapper movingEvent;
    /// <summary>
    /// Copy of follower.isMoving as of the last moveListeners call; it gates the per-frame sound
    /// position updates.
    /// </summary>
    protected bool moving;

    [Tooltip("Places at each stop when reaching it: sparks, dust...")]
    [SerializeField]
    protected ParticlesStreak particlesStreakPrefab;
    /// <summary>
    /// Left null when no prefab is set, in which case StreakParticlesAtStop does nothing.
    /// </summary>
    protected EntityPool<ParticlesStreak> particlesPool;

    // Methods
    protected void Start()
    {
        if (particlesStreakPrefab != null)
        {
            particlesPool = EntityPool<ParticlesStreak>.GetPoolForGameObject(particlesStreakPrefab.gameObject, 3);
        }

        // Events are initialized with this transform before any subscription can start them.
        stopReachedEvent.Initialize(transform);
        endReachedEvent.Initialize(transform);
        movingEvent.Initialize(transform);

        if (railingsFollower != null)
        {
            railingsFollower.moveListeners += OnMovementChanged;
            railingsFollower.stopReachedListeners += OnStopReached;
            railingsFollower.endReachedListeners += OnEndReached;
            // Called once directly so the moving sound matches the follower's state at startup,
            // since moveListeners fires only on later state changes.
            OnMovementChanged(railingsFollower);
        }
    }

    protected void OnDestroy()
    {
        if(railingsFollower != null)
        {
            railingsFollower.moveListeners -= OnMovementChanged;
            railingsFollower.stopReachedListeners -= OnStopReached;
            railingsFollower.endReachedListeners -= OnEndReached;
        }
    }

    /// <summary>
    /// Stops all three sounds whenever the component or its object is disabled.
    /// </summary>
    protected void OnDisable()
    {
        stopReachedEvent.Stop();
        endReachedEvent.Stop();
        movingEvent.Stop();
    }

    protected void Update()
    {
        if (moving)
        {
            movingEvent.UpdatePosition();
        }
    }

    protected void OnMovementChanged(RailingsFollower follower)
    {
        moving = follower.isMoving;
        if(!moving)
        {
            movingEvent.Stop();
        }
        else
        {
            movingEvent.Start();
        }
    }

    protected void OnStopReached(RailingsFollower follower)
    {
        // Ignore first and last border
        int nextIndex = follower.currentIndex;
        // The follower raises this event before choosing its next target, so currentIndex is the
        // point just reached; with 4 points, only indices 1 and 2 get shake and particles.
        if (nextIndex > 0 && nextIndex < follower.path.Length - 1)
        {
            Vector3 direction = GetDirectionForFollower(follower);
            ShakeAtStop(follower, direction);
            StreakParticlesAtStop(follower.targetPosition, direction);
        }

        // Effects
        stopReachedEvent.Start();
    }

    protected void OnEndReached(RailingsFollower follower)
    {
        endReachedEvent.Start();
    }

    // Utils
    protected Vector3 GetDirectionForFollower(RailingsFollower follower)
    {
        // Direction from path[currentIndex - 1] to the follower's position, whichever way it is
        // walking; at index 0 the previous point is clamped to path[0].
        int nextIndex = follower.currentIndex;
        Vector3[] path = follower.path;
        if (nextIndex < path.Length)
        {
            Vector3 previousPoint = follower.path[Mathf.Max(0, nextIndex - 1)];
            return (follower.transform.position - previousPoint).normalized;
        }
        else
        {
            return follower.transform.up;
        }
    }

    protected void ShakeAtStop(RailingsFollower follower, Vector3 direction)
    {
        // A value of 0 or below disables the shake entirely.
        if (shakeIntensity > 0.0f)
        {
            // Multiply by current speed
            float proportionalSpeed = follower.speed;
            if (proportionalSpeed > 0.0f)
            {
                // Scales by the fraction of top speed; e.g. arriving at currentSpeed 2 with speed
                // 4 shakes at half intensity, while a speed of 0 or below is used as the factor
                // unchanged.
                proportionalSpeed = follower.currentSpeed / proportionalSpeed;
            }

            // Shake
            Shake.ScreenDirectionalShake(direction * proportionalSpeed * shakeIntensity);
        }
    }

    protected void StreakParticlesAtStop(Vector3 position, Vector3 direction)
    {
        if (particlesPool == null) return;

        ParticlesStreak streak = particlesPool.Create();
        streak.StreakOverObject(position, direction, particlesPool);
    }
}

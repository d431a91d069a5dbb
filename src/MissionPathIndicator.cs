/*
 * Moves an indicator along a list of points in repeating cycles. Every secondsBetweenCycles of
 * in-game time it jumps back to the first point, then travels node by node at speed and idles at
 * the last point until the next cycle. The trail renderer and particles are hidden while jumping
 * or idling and shown while moving. The indicator child and the particles are turned to face the
 * direction of travel. Setting path re-enables the component, and Update disables it again when
 * the path is empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class MissionPathIndicator : MonoBehaviour {

    #region Attributes

    /// <summary>
    /// The cycle duration in seconds
    /// </summary>
    public float secondsBetweenCycles = 3f;

    /// <summary>
    /// The transform the animation will start from if it wants to play
    /// </summary>
    public Transform startingTransform;

    /// <summary>
    /// Speed at which the indicator goes through the path
    /// </summary>
    public float speed = 10f;

    public TrailRenderer trailRenderer;

    public Animator animator;

    public GameObject pathIndicator;

    [Tooltip("Particles left behind. They are rotated to match movement direction")]
    [SerializeField]
    protected ParticleSystem trailParticles;
    
    #endregion

    #region Public properties

    /// <summary>
    /// Only the reference is replaced; index and nextPosition are left as they are, so a new list
    /// is followed from the current index until the next cycle restarts it from the first point.
    /// </summary>
    public List<Vector3> path 
    {
        get 
        {
            return mPath;
        }

        set 
        {
            mPath = value;
            enabled = true;
        }
    }

    #endregion
    #region State

    protected List<Vector3>     mPath = new List<Vector3>();
    /// <summary>
    /// index is only ever int.MaxValue, 1, or a value reached by stepping past nodes. A
    /// single-point path therefore always lands in the idle branch.
    /// </summary>
    protected int               index = int.MaxValue;

    protected Vector3           nextPosition = Vector3.zero;
    protected Vector3           previousPosition = Vector3.zero;
    protected float             distanceBetweenNodes = -float.MaxValue;

    /// <summary>
    /// Starting at -float.MaxValue makes the first Update begin a cycle immediately.
    /// </summary>
    protected float             nextTime = -float.MaxValue;
    protected float             trailTime;

    #endregion

    void Start()
    {
        if (trailRenderer != null)
        {
            // The configured trail time is saved so it can be restored after being zeroed to hide
            // the trail.
            trailTime = trailRenderer.time;
        }
    }

//------------------------------------------------------------------------
    void Update() {
        int count = path.Count;

        if (count == 0)
        {
            enabled = false;
            return;
        }

        // if is time to restart, just move the indicator to the start so 
        // next frames will just idle at the start before it moves on
        if (InGameTime.time > nextTime)
        {
            nextTime = InGameTime.time + secondsBetweenCycles;

            // With a single point there is nothing to travel, so only the timer and the animator
            // change, and later frames idle.
            if (count > 1)
            {
                if (trailRenderer != null)
                {
                    // A trail time of zero drops the trail, so the jump back to path[0] leaves no
                    // streak.
                    trailRenderer.time = 0.0f;
                }

                if (trailParticles != null)
                {
                    trailParticles.EnableEmission(false);
                }
                
                index = 1;

                nextPosition = path[1];
                
                transform.position = path[0];
                previousPosition = transform.position;
                
                distanceBetweenNodes = (previousPosition - nextPosition).sqrMagnitude;
            }
            
            if (animator != null)
            {
                animator.SetBool(HashedParameters.B_MOVING, true);
            }
            
            // Returning keeps the indicator at path[0] for this frame; movement begins on the next
            // one.
            return;
        }
        
        // reset trail if there is no points to follow
        if (index >= count)
        {
            if (trailRenderer != null)
            {
                trailRenderer.time = 0.0f;
            }

            if (trailParticles != null)
            {
                trailParticles.EnableEmission(false);
            }

            // just idle
            
            if (animator != null)
            {
                // The moving flag is cleared so the animator idles. Only the next cycle restart
                // moves index back to 1.
                animator.SetBool(HashedParameters.B_MOVING, false);
            }
            return;
        }
        
        if (trailParticles != null)
        {
            trailParticles.EnableEmission(true);
        }
        
        if (trailRenderer != null)
        {
            // The saved trail time is restored on each moving frame, undoing the zero set at
            // restart or idle.
            trailRenderer.time = trailTime;
        }
        
        // lastPosition is this frame's starting point, used below for the direction. MoveTowards
        // never overshoots: at speed 10 and a frame delta of 0.02 the step is 0.2 units, so a
        // 3-unit segment takes 15 frames.
        Vector3 lastPosition = transform.position;
        
        // move towards node
        transform.position = Vector3.MoveTowards(transform.position, nextPosition, speed * InGameTime.deltaTime);


        float distanceSqr = (transform.position - nextPosition).sqrMagnitude;
        // A squared distance of 0.001 is about 0.032 units. On arrival the next node becomes the
        // target; once index passes the end, nextPosition stays at the last node and the next
        // frame idles.
        if (distanceSqr < 0.001f)
        {
            index += 1;
            if (index < count)
            {
                nextPosition = path[index];
            }
            
            previousPosition = transform.position;
            distanceBetweenNodes = (previousPosition - nextPosition).sqrMagnitude;
        }
        else
        {
            // Direction is only taken while travelling; on the frame a node is reached, the
            // rotation keeps its previous value.
            if (pathIndicator != null)
            {
                Vector3 direction = (transform.position - lastPosition).normalized;

                // Setting transform.right points the indicator's local x axis along the movement.
                pathIndicator.transform.right = direction;
            }

            if (trailParticles != null) {
                Vector3 direction = (transform.position - lastPosition).normalized;
                // The signed angle is converted with Deg2Rad because ParticleSystem.startRotation
                // is in radians; it applies to particles emitted from now on.
                float angle = direction.AngleSigned(Vector3.right) * Mathf.Deg2Rad;
                trailParticles.startRotation = angle;
            }
        }
    }
}

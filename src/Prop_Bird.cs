/*
 * Makes a bird prop react to anything that enters its 2D trigger. If it has a steering agent, it
 * aims the flee behaviour at the intruder, starts moving, plays the flee animation and is
 * destroyed after a delay. Without an agent it explodes instead. Once exploded, it ignores further
 * flee requests.
 */
using UnityEngine;

public class Prop_Bird : MonoBehaviour
{
	public static int hashedTriggerFlee = Animator.StringToHash("Flee");
	public static int hashedTriggerExplode = Animator.StringToHash("Explode");
    public static int hashedTriggerStandBy = Animator.StringToHash("StandBy");

    protected bool exploded;

    public Animator animator;

    public float fleeTimeBeforeDestroying = 5.0f;
    public float distanceToFlee = 3;

    private void Awake()
    {
        // The animator is looked up on this object and its children, and this replaces any value
        // assigned in the inspector.
        animator = GetComponentInChildren<Animator>();
    }

    public void OnTriggerEnter2D(Collider2D other)
    {
        FleeFrom(other.transform);
    }

    public void FleeFrom(Transform fleeSource)
    {
        if (fleeSource == null || exploded) return;

        SteeringAgent steeringAgent = GetComponent<SteeringAgent>();

        if (steeringAgent != null)
        {
            SteeringFlee steeringFlee = GetComponentInChildren<SteeringFlee>();
            if (steeringFlee != null)
            {
                steeringFlee.target = fleeSource;
            }
            steeringAgent.Play();

            if (animator != null)
            {
                animator.SetTrigger(hashedTriggerFlee);
            }

            // A delayed Destroy removes the bird fleeTimeBeforeDestroying seconds later, which is
            // 5 by default.
            Destroy(gameObject, fleeTimeBeforeDestroying);
        }
        else
        {
            Explode();
        }
    }

    public void Explode()
    {
        // Set first so that any later FleeFrom call returns early.
        exploded = true;

        SteeringAgent steeringAgent = GetComponent<SteeringAgent>();
        if (steeringAgent != null)
        {
            steeringAgent.Stop();
        }
        if (animator != null)
        {
            animator.SetTrigger(hashedTriggerExplode);
        }
    }
}

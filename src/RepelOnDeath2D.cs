/*
 * Knocks a damageable body away when it dies and, once it lands, can leave a prefab where it came
 * to rest. Start finds the Damageable and subscribes OnEntityDead to it; OnDestroy removes that
 * subscription. The death callback sets isFlying, after which FixedUpdate waits for a fall and
 * then for a landing. OnDisable restores the rotation saved in Start.
 */
using UnityEngine;
using GARNOVO;

public class RepelOnDeath2D : MonoBehaviour
{
    public Damageable damageable;
    protected Quaternion initialRotation;
    protected bool isKinematic, isTrigger;
    
    public float impulseFactor = 4.0f;
    public Vector3 repelDirection = Vector3.up;
    protected bool shouldCheckGround;
    protected bool isFlying;
    public GameObject prefabToLeftOnLanding;
    public LayerMask obstaclesLayerMask;

    protected Rigidbody2D rigidbody2D;
    protected Collider2D collider2D;

    // Use this for initialization
    void Start()
    {
        if (damageable == null)
        {
            damageable = GetComponentInParent<Damageable>();
        }

        if (damageable == null)
        {
            // With no Damageable assigned or in a parent, the component removes itself. OnDestroy
            // then skips the unsubscribe because the field is null.
            Destroy(this);
            return;
        }

        rigidbody2D = damageable.GetComponent<Rigidbody2D>();
        collider2D = damageable.GetComponent<Collider2D>();
        initialRotation = damageable.transform.localRotation;

        damageable.listeners += OnEntityDead;
    }

    private void OnEnable()
    {
        isFlying = false;
        shouldCheckGround = false;
    }

    private void OnDisable()
    {
        if(damageable == null)
        {
            return;
        }

        damageable.transform.localRotation = initialRotation;
    }

    private void OnDestroy()
    {
        if(damageable != null)
        {
            damageable.listeners -= OnEntityDead;
        }
    }

	void FixedUpdate ()
    {
        if(!isFlying || rigidbody2D == null)
        {
            return;
        }

        float yVel = rigidbody2D.velocity.y;
		// Landing is checked only after the body starts falling. Vertical speed also passes
		// through zero at the top of the arc, and that would otherwise count as a landing.
		if(!shouldCheckGround)
        {
            if(yVel < 0)
            {
                shouldCheckGround = true;
            }
            return;
        }

        if (Mathf.Approximately(yVel, 0))
        {
            isFlying = false;
            shouldCheckGround = false;
            if (prefabToLeftOnLanding != null)
            {
                GameObject rubble = GameObjectUtils.Instantiate(prefabToLeftOnLanding);
                rubble.transform.position = damageable.transform.position;
                rubble.transform.rotation = damageable.transform.rotation;
                rubble.transform.localScale = damageable.transform.localScale;

                // Casts up to one unit down onto obstaclesLayerMask. On a hit the rubble sinks
                // 0.05 units into the surface and is aligned to its normal. Otherwise it keeps the
                // body's pose.
                RaycastHit2D hit2D = Physics2D.Raycast(rubble.transform.position, -Vector2.up, 1.0f, obstaclesLayerMask);
                if (hit2D.collider != null)
                {
                    rubble.transform.position = hit2D.point - hit2D.normal * 0.05f;
                    rubble.transform.up = hit2D.normal;
                }
                return;
            }
        }
	}

    protected void OnEntityDead(Damageable damageable)
    {
        if(rigidbody2D == null)
        {
            return;
        }

        // Repels away from the last hit. For example, repelDirection (0,1,0) minus a hit direction
        // (1,0,0) gives (-1,1,0), which normalizes to about (-0.71,0.71,0) and with impulseFactor
        // 4 becomes about (-2.83,2.83,0).
        Vector3 impulseVec = repelDirection - damageable.lastDirectionHit;
        impulseVec = impulseVec.normalized * impulseFactor;

        rigidbody2D.AddForce(impulseVec, ForceMode2D.Impulse);
        rigidbody2D.AddTorque(impulseFactor, ForceMode2D.Force);

        isFlying = true;
    }
}

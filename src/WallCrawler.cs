/*
 * Moves the object along floor-layer colliders and turns it to follow floors, walls and ceilings.
 * Each LateUpdate runs three steps in order. UpdateState raycasts from the collider centre to
 * choose a target rotation, a pivot, a move direction and the gravity. UpdateRotation turns toward
 * the target around that pivot. UpdatePosition steps along the local right axis. A linecast from
 * the previous position then pulls the body back if it passed through a collider. While a smooth
 * turn is running, state and movement are frozen until the rotation finishes.
 */
using TheraBytes.BetterUi;

public class WallCrawler : UnityEngine.MonoBehaviour {

    [TooltipAttribute("Depth for the collisions detected against walls. Colliders out of this range, simply makes the entity to turn back")]
    [UnityEngine.SerializeField]
    protected float minDepth;
    [UnityEngine.SerializeField]
    protected float maxDepth;
    [TooltipAttribute("Layer of the colliders treated as floors/walls/ceilings")]
    [UnityEngine.SerializeField]
    protected UnityEngine.LayerMask floorLayerMask;
    [TooltipAttribute("Linear movement speed")]
    [UnityEngine.SerializeField]
    protected float movementSpeed = 5f;
    [TooltipAttribute("Rigidbody's gravity will be nulled when it is crawling over a wall/ceiling")]
    [UnityEngine.SerializeField]
    protected UnityEngine.Rigidbody2D rigidbody;
    [TooltipAttribute("Colliders size and position is used to check for collisions's gravity will be nulled when it is crawling over a wall/ceiling")]
    [UnityEngine.SerializeField]
    protected UnityEngine.Collider2D collider;

    protected UnityEngine.Vector3 moveDirection;
    protected UnityEngine.Quaternion targetRotation;
    protected UnityEngine.Vector3 previousPosition; 
    protected bool rotating;
    protected UnityEngine.Vector3 rotationPivot;
    protected UnityEngine.ContactFilter2D contactFilter;
    protected float forwardDistance = 0.5f;
    protected float rotationSpeed = 5f;
    /// <summary>
    /// The defaults for halfSize and offset only apply when no collider is assigned. Start replaces
    /// them otherwise.
    /// </summary>
    protected UnityEngine.Vector3 halfSize = new UnityEngine.Vector3(0, 0.1f, 0);
    protected UnityEngine.Vector3 offset = new UnityEngine.Vector3(0, 0.1f, 0);
    /// <summary>
    /// A one-slot buffer, so each cast considers only its first hit.
    /// </summary>
    protected UnityEngine.RaycastHit2D[] hits = new UnityEngine.RaycastHit2D[1];

    [UnityEngine.SerializeField]
    [TooltipAttribute("Should turn around the corners using an angular speed proportional to the linear speed, or skip directly?")]
    protected bool smoothTurn = true;

    public float currentMovementSpeed { get; protected set; }

    private void Awake() {
        currentMovementSpeed = movementSpeed;

        contactFilter = new UnityEngine.ContactFilter2D();
        contactFilter.useLayerMask = true;
        contactFilter.SetLayerMask(floorLayerMask);
        contactFilter.useDepth = true;
        contactFilter.SetDepth(minDepth, maxDepth);
    }

    private void Start() {
        if (rigidbody == null) {
            rigidbody = GetComponent<UnityEngine.Rigidbody2D>();
        }

        if (collider != null) {
            offset = transform.InverseTransformPoint(collider.bounds.center);
            halfSize = collider.bounds.extents;

            // Degrees per second that make the turn's arc speed match the linear speed at the
            // average half-extent. For example, speed 5 with extents 0.5 gives 10 rad/s, about
            // 573°/s.
            rotationSpeed = (UnityEngine.Mathf.Rad2Deg * movementSpeed / ((halfSize.x + halfSize.y) * 0.5f));

            forwardDistance = (halfSize.x + UnityEngine.Physics2D.defaultContactOffset * 2);
        }

        targetRotation = transform.rotation;
        previousPosition = transform.position;
    }

    private void OnEnable() {
        targetRotation = transform.rotation;
        previousPosition = transform.position;

        // OnEnable runs before Start. On the first enable the default halfSize (0,0.1) gives
        // 5/0.05 = 100 rad/s, and Start then overwrites it.
        rotationSpeed = (UnityEngine.Mathf.Rad2Deg * movementSpeed / ((halfSize.x + halfSize.y) * 0.5f));
    }

    private void OnDisable() {
        if (rigidbody != null) {
            // Restores normal gravity whenever the crawler stops.
            rigidbody.gravityScale = 1f;
        }
    }

    private void LateUpdate() {
        UpdateState();
        UpdateRotation();
        UpdatePosition();

        if (!rotating || !smoothTurn) {
            // Skipped while a smooth turn swings the body around its pivot.
            SafetyCheckFromLastPosition();
        }

        previousPosition = transform.position;
    }

    protected void UpdateState() {
        if (rotating && smoothTurn) {
            return;
        }

        UnityEngine.Vector3 leftHandPos = transform.TransformPoint(offset);
        UnityEngine.Vector3 rightHandPos = leftHandPos;

        moveDirection = UnityEngine.Vector3.zero;

        UnityEngine.Vector3 currentUp = transform.up;
        UnityEngine.Vector3 hitNormal = currentUp;
        UnityEngine.Vector3 currentRight = transform.right;
        UnityEngine.RaycastHit2D hit;
        float length;

        // Reaches from the collider centre just past its bottom edge, with two contact offsets of
        // margin.
        length = offset.y + halfSize.y + UnityEngine.Physics2D.defaultContactOffset * 2;
        int hitCount = UnityEngine.Physics2D.Raycast(rightHandPos, -currentUp, contactFilter, hits, length);

        if (hitCount == 0) {
            UnityEngine.Debug.DrawRay(rightHandPos, -currentUp * length, UnityEngine.Color.yellow);

            // Nothing is below, so it may have run off an edge. The probe moves to the end of the
            // down ray and casts back along -right to find the face it just left.
            rightHandPos += -currentUp * length;

            UnityEngine.Vector3 dir = transform.position - previousPosition;
            // Lengthened by last frame's displacement projected on right, so fast movement still
            // finds the face.
            length = forwardDistance + offset.x + halfSize.x + UnityEngine.Vector3.Dot(currentRight, dir) * dir.magnitude;
            hitCount = UnityEngine.Physics2D.Raycast(rightHandPos, -currentRight, contactFilter, hits, length);
            UnityEngine.Debug.DrawRay(rightHandPos, -currentRight * length, UnityEngine.Color.green);

            if (hitCount > 0) {
                hit = hits[0];

                if (rigidbody.gravityScale > 0) {
                    rigidbody.gravityScale = 0f;
                }

                UnityEngine.Debug.DrawRay((UnityEngine.Vector3)hit.point, (UnityEngine.Vector3.up + UnityEngine.Vector3.right) * 0.25f, UnityEngine.Color.cyan);
                UnityEngine.Vector3 pos = transform.position;
                // Nudges the body two contact offsets toward the new face. Rotating about the hit
                // point then wraps it around the outer corner.
                pos += -currentUp * UnityEngine.Physics2D.defaultContactOffset * 2;
                pos.z = transform.position.z;
                transform.position = pos;
                GetTargetRotation(currentRight, (UnityEngine.Vector3)hit.normal);
                rotationPivot = (UnityEngine.Vector3)hit.point;
            } else {
                if (rigidbody.gravityScale < 1f) {
                    rigidbody.gravityScale = 1f;
                }

                // No surface was found, so it falls with gravity and turns upright around its own
                // centre without moving along.
                GetTargetRotation(currentRight, UnityEngine.Vector3.up);
                rotationPivot = transform.TransformPoint(offset);
                moveDirection = UnityEngine.Vector3.zero;
            }
            return;
        }

        hit = hits[0];

        if (rigidbody.gravityScale > 0) {
            rigidbody.gravityScale = 0f;
        }

        UnityEngine.Vector3 hitPoint = (UnityEngine.Vector3)hit.point;
        hitNormal = (UnityEngine.Vector3)hit.normal;

        rightHandPos = hitPoint + hitNormal * UnityEngine.Physics2D.defaultContactOffset * 2;
        // From just above the ground, looks ahead for a wall, that is, an inner corner. This cast
        // uses the layer mask only, not the depth range.
        hit = UnityEngine.Physics2D.Raycast(rightHandPos, currentRight, forwardDistance, floorLayerMask);

        if (hit.collider != null) {
            moveDirection = UnityEngine.Vector3.zero;

            UnityEngine.Debug.DrawLine(rightHandPos, (UnityEngine.Vector3)hit.point, UnityEngine.Color.green);
            
            UnityEngine.Vector3 cornerNormal = (UnityEngine.Vector3.up + UnityEngine.Vector3.right) * 0.25f;
            UnityEngine.Debug.DrawRay((UnityEngine.Vector3)hit.point - cornerNormal * 0.5f, cornerNormal * 0.5f, UnityEngine.Color.red);

            cornerNormal = (-UnityEngine.Vector3.up + UnityEngine.Vector3.right) * 0.25f;
            UnityEngine.Debug.DrawRay((UnityEngine.Vector3)hit.point - cornerNormal * 0.5f, cornerNormal * 0.5f, UnityEngine.Color.red);

            float hitDepth = hit.collider.transform.position.z;

            // For example, with depths 0..1 a wall at z 2 clamps to 1, which differs from 2, so
            // the crawler flips 180° on y and turns back instead of climbing.
            if (hitDepth != UnityEngine.Mathf.Clamp(hitDepth, minDepth, maxDepth)) {
                UnityEngine.Vector3 eulerAngles = transform.eulerAngles;
                eulerAngles.y += 180f;
                eulerAngles.y = eulerAngles.y % 360;
                transform.eulerAngles = eulerAngles;

                GetTargetRotation(-currentRight, currentUp);
            } else {
                UnityEngine.Vector3 pos = transform.position;
                // Pushes the body out along the wall normal by however much the wall lies closer
                // than halfSize.x, then targets standing on the wall.
                pos += (UnityEngine.Vector3)hit.normal * (halfSize.x - hit.distance);

                GetTargetRotation(currentRight, (UnityEngine.Vector3)hit.normal);
                rotationPivot = transform.TransformPoint(offset);

                pos.z = transform.position.z;
                transform.position = pos;
            }
            return;
        }

        // On plain ground it aligns up with the ground normal and moves along right.
        GetTargetRotation(currentRight, hitNormal);
        rotationPivot = transform.TransformPoint(offset);

        if (rigidbody.gravityScale != 0) {
            rigidbody.gravityScale = 0f;
        }

        moveDirection = transform.right;
    }

    protected void UpdateRotation() {
        // Degrees this frame. Without smoothTurn the whole remaining angle is used, so the turn
        // completes in one frame.
        float speed = InGameTime.deltaTime * rotationSpeed;

        if (!smoothTurn) {
            speed = UnityEngine.Quaternion.Angle(transform.rotation, targetRotation);
        }

        transform.rotation = UnityEngine.Quaternion.RotateTowards(transform.rotation, targetRotation, speed);

        UnityEngine.Vector3 pos = transform.position;
        // Orbits the position around the pivot by the same angle, so the body swings around the
        // corner point instead of spinning in place.
        pos = RotatePointAroundPivot(transform.position, rotationPivot, -transform.forward, speed);
        pos.z = transform.position.z;
        transform.position = pos;

        float angle = UnityEngine.Quaternion.Angle(transform.rotation, targetRotation);
        // Rotation counts as finished below 0.001°, and the rotation is then snapped exactly.
        rotating = angle > 0.001f;

        if (!rotating) {
            transform.rotation = targetRotation; // Ensure exact rotation when it ends
        }
    }

    protected void UpdatePosition() {
        if (rotating && smoothTurn) {
            return;
        }

        MoveFrom(transform.position);
    }

    /// <summary>
    /// Writes the transform directly and keeps z. For example, speed 5 at a delta time of 0.02
    /// moves it 0.1 units.
    /// </summary>
    protected void MoveFrom(UnityEngine.Vector3 from) {
        if (rigidbody != null) {
            UnityEngine.Vector3 posA = from;
            posA += moveDirection * currentMovementSpeed * InGameTime.deltaTime;
            posA.z = transform.position.z;
            transform.position = posA;
        } else {
            UnityEngine.Vector3 posB = from;
            posB += moveDirection * currentMovementSpeed * InGameTime.deltaTime;
            posB.z = transform.position.z;
            transform.position = posB;
        }
    }

    /// <summary>
    /// If the segment from last frame's position crosses a collider, it restarts from that
    /// position, pushed out along the hit normal by halfSize.x minus the hit distance. It returns
    /// true when it corrected the position.
    /// </summary>
    protected bool SafetyCheckFromLastPosition() {
        int hitCount = UnityEngine.Physics2D.Linecast(previousPosition, transform.position, contactFilter, hits);

        if (hitCount == 0) {
            return false;
        }

        UnityEngine.RaycastHit2D hit = hits[0];

        UnityEngine.Vector3 pos = previousPosition;
        pos += (UnityEngine.Vector3)hit.normal * (halfSize.x - hit.distance);
        pos.z = transform.position.z;
        transform.position = pos;

        return true;
    }

    /// <summary>
    /// Builds a rotation whose up is the surface normal and whose forward is Cross(normal,
    /// -currentForward). For example, forward (1,0,0) with normal (0,1,0) gives (0,0,1), which is
    /// the identity. When the normal is parallel to currentForward the cross is zero, so the
    /// current up is used instead, flipped when the normal faces along currentForward.
    /// </summary>
    protected void GetTargetRotation(UnityEngine.Vector3 currentForward, UnityEngine.Vector3 hitNormal) {
        UnityEngine.Vector3 up = UnityEngine.Vector3.Cross(hitNormal, -currentForward);

        if (up == UnityEngine.Vector3.zero) {
            up = UnityEngine.Vector3.Cross(hitNormal, -transform.up);

            if (UnityEngine.Vector3.Dot(hitNormal, currentForward) > 0) {
                up = -up;
            }
        }

        targetRotation = UnityEngine.Quaternion.LookRotation(up, hitNormal);
    }

    /// <summary>
    /// Treats axis*angles as Euler angles, which rotates about the axis only when the axis lies
    /// along a world axis.
    /// </summary>
    public UnityEngine.Vector3 RotatePointAroundPivot(UnityEngine.Vector3 point, UnityEngine.Vector3 pivot, UnityEngine.Vector3 axis, float angles) {
        UnityEngine.Vector3 vector = point - pivot; // get point direction relative to pivot
        vector = UnityEngine.Quaternion.Euler(axis * angles) * vector; // rotate it
        point = vector + pivot; // calculate rotated point
        return point; // return it
    }

    public void Play() {
        this.enabled = true;
    }

    public void Stop(bool shouldEnableGravity = true) {
        // Disabling runs OnDisable first, which sets gravity to 1. The zero below then overrides
        // it when gravity should stay off. If the component was already disabled, gravity is left
        // unchanged unless shouldEnableGravity is false.
        this.enabled = false;

        if (!shouldEnableGravity && rigidbody != null) {
            rigidbody.gravityScale = 0f;
        }
    }
}

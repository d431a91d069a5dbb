using UnityEngine;

using GARNOVO.FMODExtensions;
using GARNOVO.Math;

/// <summary>
/// Automatic higher platform climber, used mostly for AIs
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
public class LedgeClimber : MonoBehaviour
{
	public LayerMask	obstaclesLayerMask;

	/// <summary>
	/// The delegate instance that controls the behaviour of this climber
	/// If not set, all is derived from probabilities
	/// </summary>
	public LedgeClimberDelegate climberDelegate;

	/// <summary>
	/// Is the climber in the process of climbing try/jump?
	/// </summary>
	protected bool isGoingUp = false;

	/// <summary>
	/// How tall can it climb?
	/// </summary>
	public float maxClimbHeight = 2f;

	/// <summary>
	/// Minimum height between its position and the ledge
	/// </summary>
	public float minHeight = 0.1f;

	[Tooltip("Distance to check the ground below")]
	public float maxDistanceToGround = 0.15f;

	/// <summary>
	/// Max horizontal force based on the max climbing distance to consider a ledge
	/// </summary>
	public float maxHorizontalDistance = 0.5f;

	/// <summary>
	/// Min horizontal distance to consider a ledge, meant to avoid ledges just above 
	/// but not reachable
	/// </summary>
	protected float minHorizontalDistance = 0.2f;

	[Range(0f, 1f)] public float climbProbability = 1f;

	public Rigidbody2D rigidbody;

	public Collider2D collider;

	[Tooltip("Maximum seconds that it may be checking against the same collider before trying to jump")]
	public float maxTimeStuck = 1.5f;
	protected Collider2D lastCollider = null;
	protected float timeToJumpSameCollider = 0f;

	protected RaycastHit2D[] hits = new RaycastHit2D[1];

	[SerializeField] protected bool randomizeGroundCheck = false;
	[SerializeField] protected float xGroundCheckVariation = 0.1f;

	[Tooltip("If more force is needed, use this")]
	[SerializeField] protected float forceFactor = 1f;

	protected ContactFilter2D contactFilter;

	[SerializeField] protected FMODEventWrapper jumpEvent = null;


	private void Start()
	{
		jumpEvent.Initialize(this.transform);

		if (rigidbody == null)
			rigidbody = GetComponent<Rigidbody2D>();

		if (collider == null)
			collider = GetComponent<Collider2D>();

		if (collider != null)
			minHorizontalDistance = collider.bounds.extents.x * 1.5f;

		contactFilter = new ContactFilter2D();
		contactFilter.useLayerMask = true;
		contactFilter.SetLayerMask(obstaclesLayerMask);
	}

	/// <summary>
	/// Each frame looks for a ledge ahead and jumps to it when the delegate allows.
	/// </summary>
	private void Update()
	{
		// Avoid updating right after jumping
		if (isGoingUp)
			isGoingUp = rigidbody.velocity.y > 0f;

		if (isGoingUp) 
			return;

		// Without a delegate, jumping is always allowed here.
		if (climberDelegate != null && !climberDelegate.CanJump())
			return;

		Vector3 ledgePosition = new Vector3();
		Collider2D collider = CheckLedges(out ledgePosition);

		if (collider == null)
			return;

		// If is same collider destination, but we haven't waited enough to jump to the same one
		bool shouldGoTo = ShouldGoTo(ledgePosition, collider);
		// A refused jump to the same collider is retried anyway after maxTimeStuck, so the climber
		// cannot stay stuck below one ledge.
		if (!shouldGoTo && timeToJumpSameCollider > InGameTime.time)
			return;

		Vector3 origin = this.transform.position;
		Vector3 jumpDir = ledgePosition - origin;

		// Don't try to jump too high
		if (jumpDir.y > maxClimbHeight)
			return;

		// Once below the ledge also check for the horizontal distance
		float absOffset = Mathf.Abs(jumpDir.x);
		// The clamp changes the value only when it lies outside the min to max horizontal range.
		if (Mathf.Clamp(absOffset, minHorizontalDistance, maxHorizontalDistance) != absOffset)
			return;

		// Check if the ledge is behind
		if (Vector3.Dot(jumpDir, -this.transform.right) <= 0)
			return;

		ClimbTo(ledgePosition);
	}

	public bool ShouldGoTo(Vector3 ledgePosition, Collider2D currentCollider)
	{
		// New collider on the ledge. Start counting again
		if (lastCollider != currentCollider)
		{
			lastCollider = currentCollider;
			timeToJumpSameCollider = InGameTime.time + maxTimeStuck;
		}

		if (climberDelegate != null)
		{
			bool validDecision = false;
			bool shouldGo = climberDelegate.ShouldJump(ledgePosition, out validDecision);

			if (validDecision)
				return shouldGo;
		}

		// Used without a delegate, or when it gives no valid decision.
		return Random.value < climbProbability;
	}

	#region Utils

	/// <summary>
	/// Checks near ledges. Returns the collider of the ledge nearer to the ground
	/// </summary>
	/// <returns>The ledge collider, or null if none was found.</returns>
	protected Collider2D CheckLedges(out Vector3 ledgeCornerPosition)
	{
		// Check from high above, those colliders below this one, which ones are to close 
		// to this one to be considered closer to the ground
		Vector3 segment1 = this.transform.position 
			+ this.transform.right * -maxHorizontalDistance 
			+ Vector3.up * maxClimbHeight;

		// Check ground below ledge, but avoid the most distant parts
		// as the edges must be near the origin
		int collisions = Physics2D.Raycast(segment1, -Vector3.up, contactFilter, hits, maxClimbHeight - minHeight);
		if(collisions > 0)
		{
			// The hit point is already in world coordinates
			RaycastHit2D hit = hits[0];
			ledgeCornerPosition = hit.point;

			return hit.collider;
		}

		ledgeCornerPosition = Vector3.zero;
		return null;
	}

	public void ClimbTo(Vector3 ledgePosition, bool checkRoom = true)
	{
		if (ledgePosition.y - transform.position.y > maxClimbHeight)
			return;

		// Don't jump in air
		if (!IsGrounded())
			return;

		// Direction to the corner's position
		Vector3 jumpDir = (Vector3.up + ledgePosition - this.transform.position) * 0.5f;
		jumpDir *= 10f;
		jumpDir.x *= 0.5f;

		Bounds bounds = collider.bounds;
		Vector3 origin = bounds.center;

		Vector3 posGoal = ledgePosition - origin;

		float	checkDist = bounds.extents.x;

		if (checkRoom)
		{
			// Avoid colliding with other surfaces that have no ground
			Vector3 posOffset = origin + Vector3.up * checkDist * 0.5f;
			if (Physics2D.Raycast(posOffset, jumpDir.normalized, contactFilter, hits, posGoal.magnitude + checkDist) > 0)
				return;
		}

		// If there is enough room, jump on it
		float addingForce = 1f + rigidbody.drag * 0.15f + (rigidbody.mass - 1f);
		jumpDir.y *= addingForce;

		rigidbody.AddForce(jumpDir * forceFactor, ForceMode2D.Impulse);

		if(jumpEvent != null)
			jumpEvent.Start();

		// Set last so IsGrounded reports false until the body starts falling.
		isGoingUp = true;
	}

	/// <summary>
	/// Checks if it is touching the ground, no matter what the gravity direction in the current moment is 
	/// </summary>
	/// <returns></returns>
	public bool IsGrounded()
	{
		if (isGoingUp)
			return false;

		if (randomizeGroundCheck)
		{
			// Sideways jitter samples slightly different ground points, so a one-point gap does
			// not give a false reading every frame.
			return Physics2D.Raycast(transform.position + GARNOVO.Math.Constants.V3_RIGHT * Random.Range(-xGroundCheckVariation, xGroundCheckVariation),
					-transform.up, contactFilter, hits, maxDistanceToGround) > 0;
		}
		else
		{
			return Physics2D.Raycast(transform.position, -transform.up, contactFilter, hits, maxDistanceToGround) > 0;
		}
	}

	#endregion
}

/*
 * Polls a circle or rectangle for 2D colliders on the target layers and depth range, and keeps the
 * result in entities. The shape is placed relative to the transform and turned with its rotation.
 * Update samples only on a spread-out subset of frames, and GetCurrentEntities can force a sample;
 * both go through CheckTargets, which runs at most once per frame until LateUpdate clears its
 * flag. Listeners are invoked only when the set of hit colliders differs from the stored one,
 * unless forceUpdate is passed.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Detect any collider inside the range
/// </summary>
public class AreaRangeDetector : MonoBehaviour 
{
	public delegate void EntitiesAvailableEvent(AreaRangeDetector detector);

	public enum	AreaType
	{
		Circle,
		Rect
	}

	/// <summary>
	/// Rebuilt only when CheckTargets sees a change; it holds at most collidersHit.Length
	/// colliders, in the order the overlap query returned them.
	/// </summary>
	[HideInInspector]	public List<Collider2D> entities = new List<Collider2D>();

    public EntitiesAvailableEvent listeners;
	[SerializeField] protected bool hitTriggers = false;
	public int maxTargetsDetected = 3;
	public AreaType type;
	/// <summary>
	/// Offsets in local, unrotated terms; for a circle, topLeftPosition is the center offset and
	/// distance the radius.
	/// </summary>
	[HideInInspector] [SerializeField]public Vector2 topLeftPosition;
	[HideInInspector]	[SerializeField]public Vector2 bottomRightPosition;
	[HideInInspector]	[SerializeField]public float distance = 0.5f;

	protected Collider2D[] collidersHit;
	protected ContactFilter2D contactFilter;

	protected Vector3 v3_TopLeftPosition;
	protected Vector3 v3_BottomRightPosition;
	protected Vector3 size;

	protected int mTargetsDetected;
	protected int lastCollidersDetected;

	public LayerMask targetsLayerMask;

	/// <summary>
	/// Set by CheckTargets and cleared in LateUpdate or OnDisable, so repeated calls in one frame
	/// reuse the first result.
	/// </summary>
	protected bool checkedThisFrame = false;
	protected bool shouldDisable = false;

	public float minDepth = 0f;
	public float maxDepth = 1f;
	/// <summary>
	/// Samples every Nth rendered frame; frameOffset, drawn in OnEnable from 0 to N-1, staggers
	/// detectors that share the same N.
	/// </summary>
	public int frameResolution = 1;
	protected int frameOffset = 0;

	protected Quaternion lastRotation;

	/// <summary>
	/// Number of existing entities in the given area
	/// </summary>
	/// <value>The targets detected.</value>
	public int targetsDetected { 
		get {
			return mTargetsDetected;
		} 
		protected set {
			mTargetsDetected = value;
		}
	}

	protected void Awake()
	{
		contactFilter = new ContactFilter2D();
		contactFilter.useDepth = true;
		contactFilter.SetDepth (minDepth, maxDepth);
		contactFilter.useLayerMask = true;
		contactFilter.SetLayerMask(targetsLayerMask);
		contactFilter.useTriggers = true;
		collidersHit = new Collider2D[maxTargetsDetected];
	}

    protected void OnEnable()
    {
		size = VectorExtensions.Abs ((Vector3)(bottomRightPosition - topLeftPosition));

		if (collidersHit.Length != maxTargetsDetected) {
			collidersHit = new Collider2D[maxTargetsDetected];
		}
		UpdateCorners ();

		frameOffset = UnityEngine.Random.Range (0, frameResolution);
		entities.Clear ();
    }

	protected void OnDisable()
	{
		checkedThisFrame = false;
	}

	private void Update()
	{
		// With frameResolution 4 and frameOffset 2, checks run on rendered frames 2, 6, 10 and so
		// on; a value of 0 or 1 checks every frame.
		if (frameResolution <= 1 || Time.renderedFrameCount % frameResolution == frameOffset) {
			CheckTargets ();
		}
	}

	/// <summary>
	/// Get the current list of colliders detected inside the area
	/// </summary>
	public List<Collider2D> GetCurrentEntities()
	{
		CheckTargets();
		return entities;
	}

	protected void CheckTargets(bool forceUpdate = false)
	{
		if(checkedThisFrame) {
			return;
		}

		checkedThisFrame = true;

		// The component is switched on so its LateUpdate runs this frame and clears
		// checkedThisFrame, even when a disabled detector is queried; shouldDisable lets
		// LateUpdate switch it back off.
		shouldDisable = !this.enabled;
		this.enabled = true;

		// Offsets are cached in world orientation, so they are recomputed only when the rotation
		// has changed since the last UpdateCorners.
		if (lastRotation != transform.rotation) {
			UpdateCorners ();
		}
			
		int detectedTargets = 0;

		Vector3 v3Position = transform.position;
		bool queriesHitTriggerSave = true;
		if (hitTriggers) {
			queriesHitTriggerSave = Physics2D.queriesHitTriggers;
			Physics2D.queriesHitTriggers = true;
		}

		switch(type) 
   		{
		case AreaType.Circle:
			detectedTargets = Physics2D.OverlapCircle(v3Position + v3_TopLeftPosition, distance, contactFilter, collidersHit);
			break;
			
		case AreaType.Rect:
			detectedTargets = Physics2D.OverlapArea(v3Position + v3_BottomRightPosition, v3Position + v3_TopLeftPosition, contactFilter, collidersHit);
			break;
		}

		if (hitTriggers) {
			Physics2D.queriesHitTriggers = queriesHitTriggerSave;
		}

		// A change in count marks the set as new; with an equal count, each hit is looked up in
		// entities and one missing collider is enough. Example: last hits {A,B}, now {A,C}: the
		// counts match, but the search for C ends with k equal to entities.Count, so the list is
		// rebuilt.
		bool newEntitiesAvailable = lastCollidersDetected != detectedTargets && detectedTargets <= maxTargetsDetected;
		if (!newEntitiesAvailable && detectedTargets > 0) {
			for (int i = 0; i < collidersHit.Length && i < detectedTargets; ++i) {
				Collider2D col = collidersHit [i];
				int k = 0;
				for (; k < entities.Count; ++k) {
					if (col == entities [k]) {
						break;
					}
				}
				if (k == entities.Count) {
					newEntitiesAvailable = true;
					break;
				}
			}
		}
		lastCollidersDetected = detectedTargets;

		if (!newEntitiesAvailable && !forceUpdate) {
			return;
		}

		targetsDetected = Mathf.Min(detectedTargets, collidersHit.Length);
		entities.Clear();
		for (int i = 0; i < targetsDetected; ++i) {
			entities.Add (collidersHit[i]);
		}

		if (listeners != null) {
			listeners.Invoke (this);
		}
	}

	private void LateUpdate()
	{
		checkedThisFrame = false;
		this.enabled = !shouldDisable;
	}

	public Vector3 GetCenter()
	{
		UpdateCorners ();
		Vector3 v3Position = transform.position;
        v3Position += (v3_BottomRightPosition + v3_TopLeftPosition) * 0.5f;

        return v3Position;
    }

	[ContextMenu("Update corners")]
	public void UpdateCorners()
	{
		Transform trf = transform;
		v3_TopLeftPosition = trf.TransformDirection(topLeftPosition);
		v3_BottomRightPosition = trf.TransformDirection(bottomRightPosition);
		lastRotation = trf.rotation;
	}

	public Vector3 GetSize()
	{
		// Computed in OnEnable as absolute per-axis differences of the unrotated corners, so it
		// ignores rotation and later corner edits until the next enable.
		return size;
	}
}

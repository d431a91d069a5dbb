using UnityEngine;
using System.Collections.Generic;

/**
 *	The stream weapon inflicts damage applying a square to the space between the muzzle and the tip of the stream.
 *	The tip moves forward until it meets an impassable obstacle
 */
public class StreamWeapon : Weapon
{	
    
	public float moveSpeed = 5f;

	public bool disappearOnCollide = false;

	public LineRenderer lineRenderer;

	public LayerMask impassableLayerMask;
	public LayerMask damageableLayerMask;

    public Transform tip; //used to track the head of the laser beam

	public float radius = 1f;
    protected float initialUVsTileX = 1f;

    //where is the end of the laser currently, set when colliding or moved forward while attacking
    protected Vector3 tipPosition;

    public HashSet<Damageable> hitDamageables = new HashSet<Damageable>();
    protected Collider2D[] collidersHit = new Collider2D[0];
    protected RaycastHit2D[] hits = new RaycastHit2D[1];
    public int maxTargetsDetected = 20;


    //if the line has 0 height, the whole laser can potentially be missed by the camera (because it is very easy for objects to end up behind in z)
    //so the line is offset in z by a small amount
    public float lineRendererExtraZ = 2f;

    /// <summary>
    /// A stream that is already firing reports not ready, so a second Attack cannot restart it and
    /// snap the tip back to the muzzle.
    /// </summary>
    public override bool ready
    {
        get { return !mAttackingContinuously && base.ready; }
    }

	protected override void Awake()
	{
		base.Awake();
		if (lineRenderer != null)
		{
            //We don't want the position to depend on the render root (which is the character)
            lineRenderer.useWorldSpace = true; 

            //To scale the texture accordingly
            if (lineRenderer.material != null)
                initialUVsTileX = lineRenderer.material.mainTextureScale.x;
		}

		// The buffer length caps how many damageables one overlap query can report; colliders
		// beyond maxTargetsDetected in the area are ignored that frame.
		collidersHit = new Collider2D[maxTargetsDetected];
	}

	void OnEnable()
	{
		tipPosition = transform.position;
	}

	protected override void OnDisable()
	{		
        tipPosition = transform.position;
		if (lineRenderer != null)
            lineRenderer.enabled = false;
	}

	protected void Update()
	{	
		if (mAttackingContinuously)
		{			
            // The tip advances every frame while attacking, so the beam keeps growing until the
            // linecast below stops it at an impassable collider.
            tipPosition += transform.right * moveSpeed * InGameTime.deltaTime;
			CheckCollisions();
            UpdateRenderer();
		}
	}

	protected void CheckCollisions()
	{
		int mask = impassableLayerMask.value;

		Vector3 position = transform.position;

		if (Physics2D.LinecastNonAlloc(position, tipPosition, hits, mask) > 0)
		{
            // Only the first impassable hit is kept because the hits buffer holds one result; the
            // tip is pulled back to it, so the beam never passes through a wall.
            tipPosition = hits[0].point;
            if (lineRenderer != null && lineRenderer.material != null)
			{
                float extraLength = (tipPosition - position).magnitude; //new tip - origin position
                Vector2 scale = lineRenderer.material.mainTextureScale;
				// Texture tiling follows the beam length, e.g. a 4 unit beam with an initial tile
				// of 1 gives scale.x 4, so the texture repeats instead of stretching.
				scale.x = extraLength * initialUVsTileX;
				lineRenderer.material.mainTextureScale = scale;
			}
		}

        //Check in an area between muzzle and target
        mask = this.damageableLayerMask.value;
        // The damage box spans the muzzle to the tip with radius on each side; it is axis aligned,
        // so a diagonal beam covers a wider box than the drawn line.
        Vector2 topLeft  = position  + transform.up * radius;
        Vector2 bottomRight = tipPosition - transform.up * radius;
        int hitCount = Physics2D.OverlapAreaNonAlloc(topLeft, bottomRight, collidersHit, mask);

        if (hitCount == 0)
            return; //By far one of the most common cases, just exit early

        this.hitDamageables.Clear();
        Transform weaponRoot = transform.root;
		for (int i = 0; i < hitCount; ++i)
		{
            Transform hittedTransform = collidersHit[i].transform;

            // Colliders under the same root as the weapon, such as the wielder, are skipped so the
            // beam never damages its own character.
            if (hittedTransform.root != weaponRoot)
			{
                DealDamage(hittedTransform.GetComponent<Damageable>(), false);
			}            
        }
	}

    public override void AttackContinuous(Damageable damageable = null)
    {
        // AttackContinuous reuses the stored chargeTime, so continuous firing keeps the last
        // charge level.
        Attack(chargeTime, damageable);
    }

	public override void StopAttack()
	{
		base.StopAttack();
		if (muzzleAnimator != null)
            muzzleAnimator.SetBool(hashedBoolAttack, false);
	}

    protected override void AttackInternal(float chargedRatio = 0f)
    {
        enabled = true;
        // mAttackingContinuously must be set before base.AttackInternal runs, since Update and
        // ready both depend on it.
        mAttackingContinuously = true;
        
        //Reset tip position at begining execution
        tipPosition = transform.position;               

        base.AttackInternal(chargedRatio);
    }

    public override void PlayAnimationWeapon(bool charged = false)
	{
        if (!updateAnimator)
            return;

		if (attackerAnimator != null)
		{
			if (loopAttackAnimation)
				attackerAnimator.SetBool(hashedBoolAttack, true);
			else
                attackerAnimator.SetTrigger(hashedTriggerAttack);

		}
		if (muzzleAnimator != null)
		{
			if (loopAttackAnimation)
				muzzleAnimator.SetBool(hashedBoolAttack, true);
			else
                muzzleAnimator.SetTrigger(charged ? hashedTriggerChargedAttack : hashedTriggerAttack);
		}

        //Lastly, update the last position
        tipPosition = this.transform.position;
        UpdateRenderer();
	}

    protected void UpdateRenderer()
    {
        if (tip != null)
            tip.transform.position = tipPosition;


        //Setup the renderer accordingly
        if (lineRenderer != null)
        {
            if (mAttackingContinuously)
            {
                // Both ends are pushed along z by the same amount so the flat line stays in front
                // of the camera while keeping its 2D shape.
                lineRenderer.SetPosition(0, transform.position + Vector3.forward * lineRendererExtraZ);
                lineRenderer.SetPosition(1, tipPosition + Vector3.forward * lineRendererExtraZ);
                // The drawn width equals the damage box height, radius on each side of the line.
                lineRenderer.startWidth = radius * 2f;
                lineRenderer.endWidth = radius * 2f;
                lineRenderer.enabled = true;
            }
            else
            {
                lineRenderer.enabled = false;
            }
        }        
    }
}

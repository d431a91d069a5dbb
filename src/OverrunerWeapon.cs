/*
 * Damages a Damageable it runs into, scaled by how fast and how head-on the collision is. Both 2D
 * and 3D collision callbacks pass the first contact point to DealDamageOnImpact, which uses the
 * root rigidbody's velocity, filters by minimum speed and alignment, and gives the resulting
 * factor to ReceiveDamage. FixedUpdate keeps the last two physics-step positions.
 */
using UnityEngine;

public class OverrunerWeapon : Weapon
{
    [SerializeField]
    protected Rigidbody2D rootRigidbody;
    [SerializeField]
    protected Collider2D collider;
    public float minimumDotProduct = 0.5f;
    public bool useMass = true;
    public float minSpeedForDamage = 0.5f;
    public float minSpeedForFullDamage = 2f;
    public float forceFactor = 0.5f;

    /// <summary>
    /// One-element buffer: only the first contact is read, with no allocation per collision.
    /// </summary>
    protected ContactPoint2D[] contactPoints = new ContactPoint2D[1];
    protected Vector3 previousPosition;
    protected Vector3 lastPosition;

    protected override void Awake()
    {
        base.Awake();

        if (rootRigidbody == null)
        {
            rootRigidbody = GetComponent<Rigidbody2D>();
        }

        if (collider == null)
        {
            collider = GetComponent<Collider2D>();
        }
    }

    void OnEnable()
    {
        previousPosition = transform.position;
        lastPosition = transform.position;
    }

    protected void OnCollisionEnter2D(Collision2D collision)
    {
        int numberOfContacts = collision.GetContacts(contactPoints);
        if (numberOfContacts > 0)
        {
            // A null rigidbody on the other object is passed as a flag that changes how alignment
            // is judged below.
            DealDamageOnImpact(collision.gameObject, collision.rigidbody == null, (Vector3)collision.relativeVelocity, contactPoints[0].point);
        }
    }

    protected void OnCollisionEnter(Collision collision)
    {
        if (collision.contacts.Length > 0)
        {
            DealDamageOnImpact(collision.gameObject, collision.rigidbody == null, collision.relativeVelocity, collision.contacts[0].point);
        }
    }

    protected void DealDamageOnImpact(GameObject other, bool otherRigidbodyIsNull, Vector3 impactDirection, Vector3 impactPoint)
    {
        if (rootRigidbody == null)
        {
            return;
        }

        Damageable damageable = other.GetComponent<Damageable>();

        if (damageable == null)
        {
            return;
        }

        Vector3 velocity = rootRigidbody.velocity;
        // A squared threshold of 0.0001 means a speed under 0.01, in which case the collision's
        // relative velocity stands in.
        if (velocity.sqrMagnitude < 0.0001f)
        {
            velocity = impactDirection;
        }

        float magnitude = velocity.magnitude;

        if (magnitude < minSpeedForDamage)
        {
            return;
        }

        Vector3 velocityDirection = velocity.normalized;

        if (otherRigidbodyIsNull)
        {
            // Against an object without a rigidbody, the impact is treated as fully aligned, so
            // the dot product is 1.
            impactDirection = velocityDirection;
        }
        else
        {
            impactDirection.Normalize();
        }

        // The absolute value lets either head-on sense pass; a 60 degree angle gives 0.5, just
        // meeting the default minimum.
        float dotProduct = Mathf.Abs(Vector3.Dot(impactDirection, velocityDirection));

        if (dotProduct < minimumDotProduct)
        {
            return;
        }

        // Factor is alignment times speed, then times mass when useMass is set.
        dotProduct = Mathf.Clamp01(dotProduct) * magnitude;

        if (useMass)
        {
            dotProduct *= rootRigidbody.mass;
        }

        if (magnitude < minSpeedForFullDamage)
        {
            // Linear ramp between the two speeds: with defaults 0.5 and 2, speed 1.25, alignment 1
            // and mass 1 gives 1.25 × 0.75 / 1.5 = 0.625.
            dotProduct *= (magnitude - minSpeedForDamage) / (minSpeedForFullDamage - minSpeedForDamage);
        }

        Damage[] transferedDamages = null;
        TransferDamages(null, ref transferedDamages, false, false);

        WeaponWillDamage(damageable, ref transferedDamages);

        int damagesReceived = damageable.ReceiveDamage(transferedDamages, additionalDamages, teamID, impactPoint, attacker, dotProduct);

        NotifyDamage(damagesReceived, damageable);
    }

    private void FixedUpdate()
    {
        previousPosition = lastPosition;
        lastPosition = transform.position;
    }
}

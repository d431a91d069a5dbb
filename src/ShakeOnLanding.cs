/*
 * Shakes the camera on landings. FixedUpdate stores the body's vertical velocity each physics
 * step. OnCollisionEnter2D reads that stored value as the impact speed, skips slow or overhead
 * contacts, and maps the rest into a landing shake.
 */
using UnityEngine;

public class ShakeOnLanding : MonoBehaviour
{
    [SerializeField] protected Rigidbody2D rigidbody;
    protected float velocity;

    public float factor = 1.0f;
    public float minVelocity = 2.0f;
    public float maxVelocity = 10.0f;
    protected ContactPoint2D[] contactPoints = new ContactPoint2D[1];

    private void Start()
    {
        if(rigidbody == null)
        {
            rigidbody = GetComponent<Rigidbody2D>();
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if(rigidbody == null)
        {
            return;
        }

        velocity = Mathf.Abs(velocity);
        if (minVelocity > velocity)
        {
            return;
        }

        float originY = rigidbody.position.y;
        int points = collision.GetContacts(contactPoints);
        if (points > 0)
        {
            // Only the first contact is checked; a contact above the body's position counts as a
            // hit from above and causes no shake.
            if(contactPoints[0].point.y > originY)
            {
                return;
            }
        }

        // Speed is clamped to min–max and offset by min, so 7 with limits 2 and 10 and factor 1
        // gives a magnitude of 5.
        velocity = (Mathf.Clamp(velocity, minVelocity, maxVelocity) - minVelocity) * factor;

        Shake.ScreenLandingShake(velocity);
    }

    private void FixedUpdate()
    {
        if (rigidbody == null)
        {
            return;
        }
        velocity = rigidbody.velocity.y;
    }
}

/*
 * Turns a moving container into a weapon. Each frame, while its rigidbody moves faster than a
 * speed threshold, it attacks every detected target lying roughly ahead of its motion and knocks
 * that target aside with an impulse.
 */
using UnityEngine;

public class Prop_Container : MonoBehaviour
{
    public TargetsAreaDetector targetsDetector;
    public Weapon weapon;
    protected Rigidbody2D rigidbody2D;

    public float repelForce = 3.0f;

    private void Awake()
    {
        rigidbody2D = GetComponent<Rigidbody2D>();
    }

    private void Update()
    {
        if (rigidbody2D != null)
        {
            // A squared speed above 6 means a speed above about 2.45 units per second.
            if (rigidbody2D.velocity.sqrMagnitude > 6)
            {
                Vector3 velocity = rigidbody2D.velocity;
                float velocityMagnitudeMax = Mathf.Clamp(velocity.magnitude, 0, repelForce);
                velocity.Normalize();

                // Crossing the direction with the forward axis gives a sideways vector; for a
                // velocity of (1,0,0) it is (0,-1,0).
                Vector3 normalVelocity = Vector3.Cross(velocity, Vector3.forward);
                Vector3 position = transform.position;

                Damageable[] targets = targetsDetector.GetCurrentTargets();
                // Only the first targetsDetected entries of the returned array are read.
                for(int i = 0; i < targetsDetector.targetsDetected; ++i)
                {
                    Damageable target = targets[i];
                    Vector3 targetDir = target.transform.position - position;
                    targetDir.Normalize();
                    // A dot product above 0.76 keeps only targets within about 40 degrees of the
                    // direction of travel.
                    if (Vector3.Dot(targetDir, velocity) > 0.76f)
                    {
                        weapon.Attack(0, target);

                        Rigidbody2D targetRB2D = target.GetComponent<Rigidbody2D>();
                        if (targetRB2D != null)
                        {
                            // Example: speed 4 with repelForce 3 clamps to 3, and targetDir (1,0)
                            // plus side (0,-1) gives an impulse of (6,-6).
                            Vector2 repelDir = velocityMagnitudeMax * (targetDir + normalVelocity) * 2.0f;
                            targetRB2D.AddForce(repelDir, ForceMode2D.Impulse);
                        }
                    }
                }

            }
        }
    }
}

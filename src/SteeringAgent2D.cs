/*
 * A steering agent for the XY plane. Its movement comes from the algorithm's 2D steering with z
 * left at zero, and it faces its direction by flipping instead of rotating.
 */
using UnityEngine;

public class SteeringAgent2D : SteeringAgent
{
    public bool flipWithScale = false;

    protected override Vector3 GetMovement()
    {
        Vector2 movement2D = steeringAlgorithm.LinearSteering2D(this);
        Vector3 movement = V3_ZERO;
        movement.x = movement2D.x;
        movement.y = movement2D.y;
        return movement;
    }

    public override void FaceDirection(Vector3 directionNormalized)
    {
        if (inverseFacingDirection)
        {
            directionNormalized = -directionNormalized;
        }

        if (!flipWithScale)
        {
            Vector3 direction = transform.eulerAngles;

            // Moving right sets a y rotation of 180 and moving left sets 0; a zero x leaves the
            // rotation unchanged.
            if (directionNormalized.x > 0)
            {
                direction.y = 180;
            }
            else if (directionNormalized.x < 0)
            {
                direction.y = 0;
            }

            transform.eulerAngles = direction;
        }
        else
        {
            Vector3 scale = transform.localScale;
            float scaleMagnitude = Mathf.Abs(scale.x);

            // Scale mode keeps the size of x and sets only its sign: positive when moving left,
            // negative otherwise.
            scale.x = directionNormalized.x < 0 ? scaleMagnitude : -scaleMagnitude;

            transform.localScale = scale;
        }
    }
}

/*
 * Moves a 2D agent through a Rigidbody2D, either by setting its position directly or with
 * MovePosition, then applies the inherited facing.
 */
using UnityEngine;

public class SteeringAgentPhysics2D : SteeringAgent2D
{
    public bool useMovePositionInstead = false;

    [SerializeField]
    protected Rigidbody2D rigidbody;

    protected override void UpdatePosition(Vector3 amount)
    {
        // Direct assignment teleports the body, while MovePosition moves it during the next
        // physics step.
        if (!useMovePositionInstead)
        {
            Vector3 position = rigidbody.position;
            position.x += amount.x;
            position.y += amount.y;
            rigidbody.position = position;
        }
        else
        {
            Vector2 position = V2_ZERO;
            position.x = transform.position.x + amount.x;
            position.y = transform.position.y + amount.y;
            rigidbody.MovePosition(position);
        }

        if (faceMovementDirection)
        {
            FaceDirection(velocity.normalized);
        }
    }
}

/*
 * Filters a movement vector, optionally keeping only its larger horizontal axis, and stops an
 * agent's velocity when the filtered movement is zero.
 */
using UnityEngine;

public class OrthogonalMovementLimiter : MonoBehaviour
{
    public bool useOneAxisOnly;

    public Vector3 FilterMovement(SteeringAgent agent, Vector3 increment)
    {
        Vector3 result = this.FilterMovement(agent.transform.position, increment);

        if (result == Vector3.zero)
        {
            agent.velocity = Vector3.zero;
        }

        return result;
    }

    public Vector3 FilterMovement(Vector3 position, Vector3 movement)
    {
        if (movement == Vector3.zero)
        {
            return movement;
        }

        Vector3 result = movement;

        if(useOneAxisOnly)
        {
            // Ties keep z: (2, 0, 2) has its x zeroed, while (3, 1, 2) has its z zeroed; y is
            // never changed.
            if (Mathf.Abs(movement.x) > Mathf.Abs(movement.z))
            {
                result.z = 0f;
            }
            else
            {
                result.x = 0f;
            }
        }

        return result;
    }
}

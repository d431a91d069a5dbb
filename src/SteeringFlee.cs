/*
 * Returns a full-strength push away from the target, measured from this component's own transform,
 * or zero when no target is set.
 */
using UnityEngine;

public class SteeringFlee : ISteeringAlgorithm
{
    public Transform target;

    public override Vector3 LinearSteering(SteeringAgent agent)
    {
        if(target == null)
        {
            return Vector3.zero;
        }

        Vector3 direction = transform.position - target.position;

        direction.Normalize();

        if (agent != null)
        {
            direction *= agent.maxAcceleration;
        }

        return direction;
    }
}

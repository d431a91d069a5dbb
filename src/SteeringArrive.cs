/*
 * Scales the seek direction to a desired speed that shrinks inside slowDownRadius, then returns
 * the acceleration needed to reach that speed in timeToTarget.
 */
using UnityEngine;

public class SteeringArrive : SteeringSeek
{
    public float slowDownRadius = 10f;
    public float timeToTarget = 0.5f;

    public override Vector3 LinearSteering(SteeringAgent agent)
    {
        Vector3 total = base.LinearSteering(agent);

        if (total == V3_ZERO) { return total; }

        total /= agent.maxAcceleration;
        
        // For example, with a unit direction, maxSpeed 5, distanceToTarget 4 and a radius of 10,
        // the desired speed is 2.
        total *= agent.maxSpeed * Mathf.Min(1, distanceToTarget / slowDownRadius);
        
        total -= agent.velocity;

        total /= timeToTarget;

        if (total.magnitude > agent.maxAcceleration)
        {
            total.Normalize();
            total *= agent.maxAcceleration;
        }

        return total;
    }
}

/*
 * Steers at full maxAcceleration along the agent's facing, which is transform.forward in 3D and
 * transform.right in 2D.
 */
using UnityEngine;

/// <summary>
/// The agent will move forward using its maxAcceleration value
/// </summary>
public class SteeringForward : ISteeringAlgorithm
{
	public override Vector3 LinearSteering(SteeringAgent agent)
	{
        float linear = agent.maxAcceleration;

        Vector3 v = agent.transform.forward;
        v.x *= linear;
        v.y *= linear;
        v.z *= linear;

        return v;
    }

    public override Vector2 LinearSteering2D(SteeringAgent2D agent)
    {
        float linear = agent.maxAcceleration;
        // In 2D the right axis counts as forward. For example, maxAcceleration 3 while facing +x
        // gives (3, 0).
        Vector2 v = agent.transform.right;
        v.x *= linear;
        v.y *= linear;

        return v;

    }
}

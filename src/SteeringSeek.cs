using UnityEngine;
using System;

/// <summary>
/// Move towards a target position at full acceleration
/// </summary>
public class SteeringSeek : ISteeringAlgorithm
{

	/// <summary>
	/// When set, this overrides targetPos on every steering call.
	/// </summary>
	public Transform target;

	/// <summary>
	/// When is this treated as arrived?
	/// </summary>
	public float radius;


	/// <summary>
	/// Position of the target
	/// </summary>
	public Vector3 targetPos;
	/// <summary>
	/// Shows how far is the agent from the target. Useful for pursue and arrive algorithms
	/// </summary>
	protected float mDistanceToTarget;
	
	/// <summary>
	/// Global action to call when the agent has arrived
	/// </summary>
	public Action callOnArrive;


    /// <summary>
    /// Cached by LinearSteering. It keeps its last value when the agent is exactly on the target.
    /// </summary>
    public float distanceToTarget
    {
        get
        {
            return mDistanceToTarget;
        }
        protected set
        {
            mDistanceToTarget = value;
        }
    }


	/// <summary>
	/// Gets the distance to target taking 'from' as current position
	/// </summary>
	/// <returns>The distance to target.</returns>
	/// <param name="from">From.</param>
	public float DistanceToTarget(Vector3 from)
	{
		// Also refreshes targetPos as a side effect.
		if(target != null)
		{
			targetPos = target.transform.position;
		}

		return (targetPos - from).magnitude;
	}

    public override Vector3 LinearSteering(SteeringAgent agent)
    {
        if (target != null)
        {
            targetPos = target.transform.position;
        }

        Vector3 v;
        Vector3 pos = agent.transform.position;
        v.x = targetPos.x - pos.x;
        v.y = targetPos.y - pos.y;
        v.z = targetPos.z - pos.z;

        //Comparing to V3 zero
        if (Mathf.Approximately(v.sqrMagnitude, 0))
        {
            // The agent is on the target: zero is returned without updating distanceToTarget or
            // calling callOnArrive.
            return v;
        }

        distanceToTarget = v.magnitude;

        //Check whether we have arrived
        if (distanceToTarget < radius)
        {
            // Runs on every call while inside radius, not just once.
            if (callOnArrive != null)
            {
                callOnArrive();
            }

            return V3_ZERO;
        }


        // Normalizing gives full maxAcceleration at any distance, so there is no slowing on
        // approach.
        v.Normalize();

        float linear = agent.maxAcceleration;

        v.x *= linear;
        v.y *= linear;
        v.z *= linear;

        return v;

    }

    public override Vector2 LinearSteering2D(SteeringAgent2D agent)
    {
        Vector3 v = LinearSteering(agent);

        // z is discarded. Only x and y are copied.
        Vector2 result = V3_ZERO;
        result.x = v.x;
        result.y = v.y;

        return result;

    }
}

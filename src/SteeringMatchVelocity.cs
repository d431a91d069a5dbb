using UnityEngine;

/// <summary>
/// Change the velocity until we match the target's velocity
/// </summary>
public class SteeringMatchVelocity : ISteeringAlgorithm
{

	/// <summary>
	/// The agent whose velocity we want to match
	/// </summary>
	public SteeringAgent target;

	protected float sqrMaxAcceleration;

	/// <summary>
	/// How rapid do you want to reach the end
	/// </summary>
	public float timeToTarget = 0.5f;

	public override Vector3 LinearSteering(SteeringAgent agent)
	{
		if(agent == null)
		{
			return Vector3.zero;
		}

		// This is the acceleration that closes the velocity gap in timeToTarget seconds, so
		// timeToTarget must be above zero. A gap of 4 over 0.5 s gives 8 before the clamp below.
		Vector3 v = target.velocity - agent.velocity;

		// apply and slow the catchup based on time
		v = v/timeToTarget;

		// Keeps the direction and caps the length at maxAcceleration.
		if ( v.magnitude > agent.maxAcceleration )
		{   
			v.Normalize();
			v *= agent.maxAcceleration;
		}

		return v;
	}
}

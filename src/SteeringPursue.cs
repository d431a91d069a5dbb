using UnityEngine;

/// <summary>
/// Seek a moving entity with movement prediction
/// </summary>
public class SteeringPursue : SteeringSeek
{

	/// <summary>
	/// The agent we are pursuing
	/// </summary>
	public SteeringAgent pursueTarget;

	/// <summary>
	/// The maximum time we'll look ahead. Higher values = pursuing after more expensive predictions
	/// </summary>
	public float maxPredictionTime = 4;


	public override Vector3 LinearSteering(SteeringAgent agent)
	{
		targetPos = pursueTarget.transform.position;

		// Calculate how far is to the target now
		float distance = (pursueTarget.transform.position - agent.transform.position).magnitude;

		// Get our agent's velocity
		float ourSpeed = agent.velocity.magnitude;

		// Look-ahead time is distance over our speed, capped at maxPredictionTime. At distance 10
		// and speed 5 it is 2 s; at speed 1 it is capped at 4.
		if( ourSpeed < distance/maxPredictionTime)
		{
			targetPos += pursueTarget.velocity * maxPredictionTime;
		}
		else
		{
			targetPos += pursueTarget.velocity * distance/ourSpeed;
		}

		// Seek replaces targetPos with its own target whenever that is set, so target must stay
		// null for the prediction to count.
		return base.LinearSteering(agent);
	}

}

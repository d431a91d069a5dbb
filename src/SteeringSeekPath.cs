/*
 * Follows a waypoint list by handing intermediate points to a seek algorithm and the last point to
 * an arrive algorithm. Assigning path aims the matching algorithm at the first point.
 * LinearSteering forwards to the active algorithm until the agent is within threshold, then takes
 * the next point off the front of the list. The list is consumed in place, and once it is empty
 * the agent's velocity is zeroed and hasArrived is set.
 */
using UnityEngine;
using AI.Pathfinding;
using System.Collections.Generic;

public class SteeringSeekPath : ISteeringAlgorithm
{

	public SteeringSeek seekAlgorithm;
	
	public SteeringArrive arriveAlgorithm;

	/// <summary>
	/// The algorithm currently steering the agent
	/// </summary>
	public SteeringSeek activeAlgorithm;

	/// <summary>
	/// When we get this close, we've got close enough to our target.
	/// </summary>
	public float threshold = 0.1f;

	protected float sqrThreshold = 0.01f;

	/// <summary>
	/// Is it done? Are we there yet?
	/// </summary>
	public bool hasArrived = true;


	protected List<Vector3> mPath;
	public List<Vector3> path
	{
		get
		{
			return mPath;
		}
		set
		{

			mPath = value;
			// A null or empty path leaves hasArrived true, so LinearSteering returns zero straight
			// away.
			hasArrived = true;

			Vector3 initialPos = transform.position;

			//Set path
			if(mPath != null && mPath.Count > 0)
			{
				initialPos = path[0];
				hasArrived = false;
			}

			if(mPath != null && mPath.Count > 1)
			{
				if(seekAlgorithm != null)
				{
					seekAlgorithm.targetPos = initialPos;

					activeAlgorithm = seekAlgorithm;
				}
			}
			else if(mPath != null && mPath.Count == 1)
			{
				if(arriveAlgorithm != null)
				{
					arriveAlgorithm.targetPos = initialPos;

					activeAlgorithm = arriveAlgorithm;
				}
			}

		}
	}



	public override Vector3 LinearSteering(SteeringAgent agent)
	{
		if(hasArrived)
		{
			return V3_ZERO;
		}

		float sqrDistanceToTarget = (agent.transform.position - activeAlgorithm.targetPos).sqrMagnitude;

		// Squared distances avoid a square root. A threshold of 0.1 compares against 0.01.
		if(sqrDistanceToTarget > (threshold * threshold))
		{
			return activeAlgorithm.LinearSteering(agent);
		}
		else
		{
			if(path.Count > 1)
			{
				activeAlgorithm = seekAlgorithm;

				seekAlgorithm.targetPos = path[0];

				path.RemoveAt(0);

				return seekAlgorithm.LinearSteering(agent);
			}
			else if(path.Count == 1)
			{
				activeAlgorithm = arriveAlgorithm;
				arriveAlgorithm.targetPos = path[0];

				path.RemoveAt(0);

				return arriveAlgorithm.LinearSteering(agent);
			}
			else
			{
				// Brake
				activeAlgorithm = arriveAlgorithm;

				agent.velocity = Vector3.zero;

				seekAlgorithm.targetPos = agent.transform.position;

				hasArrived = true;

				return V3_ZERO;
			}



		}
	}

}

using UnityEngine;

public class SteeringOscillate : ISteeringAlgorithm
{
	/// <summary>
	/// How big the oscillation should be. < 1 for smaller amounts, > 1 for larger amounts. 
	/// </summary>
	public float amplitude = 0.5f;

	/// <summary>
	/// How fast the oscillation will go up and down. Higher values for faster oscillation
	/// </summary>
	public float rate = 2;


	public bool useLocalUp = true;

    public override Vector3 LinearSteering(SteeringAgent agent)
    {
        if (useLocalUp)
        {
            // Swings between plus and minus maxAcceleration*amplitude. One cycle takes 2π/rate
            // seconds, about 3.1 s at rate 2.
            return agent.transform.up * agent.maxAcceleration * amplitude * Mathf.Sin(Time.time * rate);
        }

        return Vector3.up * agent.maxAcceleration * amplitude * Mathf.Sin(Time.time * rate);
    }

    public override Vector2 LinearSteering2D(SteeringAgent2D agent)
    {
        // Reuses the 3D result, and the conversion to Vector2 drops z.
        return LinearSteering(agent);
    }


}

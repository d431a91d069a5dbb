using UnityEngine;

/// <summary>
/// Try to keep the agent moving in the direction specified. Think of it as a simple controller.
/// 
/// </summary>
public class SteeringFloat : ISteeringAlgorithm
{

	/// <summary>
	/// Which layers will count as ground?
	/// </summary>
	[SerializeField]
	protected LayerMask groundLayer;


	/// <summary>
	/// Offset from the transfom
	/// </summary>
	[SerializeField]
	protected Vector3 offset = SteeringAgent.V3_ZERO;

	/// <summary>
	/// How height we'll keep from the ground.Max raycast distance
	/// </summary>
	[SerializeField]
	protected float height = 2;

    private RaycastHit[] hits3D = new RaycastHit[1];

    public override Vector3 LinearSteering(SteeringAgent agent)
    {
        Vector3 gravity = Physics.gravity.normalized;

        // Casts along gravity, so the agent hovers against whichever way gravity points. Only the
        // first hit is stored.
        if (Physics.RaycastNonAlloc(agent.transform.position + offset, gravity, hits3D, height, groundLayer.value) > 0)
        {
            // The push grows as the ground gets closer. Half the height gives half of
            // maxAcceleration, contact gives all of it, and a hit at the ray's end gives zero.
            float sin = agent.maxAcceleration * (1f - hits3D[0].distance / height);

            Vector3 v = -gravity;
            v.x *= sin;
            v.y *= sin;
            v.z *= sin;

            return v;
        }

        return SteeringAgent.V3_ZERO;
    }

    public override Vector2 LinearSteering2D(SteeringAgent2D agent)
    {
        Vector2 gravity = Physics2D.gravity.normalized;

        RaycastHit2D hit = Physics2D.Raycast(agent.transform.position + offset, gravity, height, groundLayer.value);

        if (hit.collider != null)
        {
            // fraction is hit distance over height, so this follows the same ramp as the 3D
            // version.
            float sin = agent.maxAcceleration * (1f - hit.fraction);

            Vector2 v = -gravity;
            v.x *= sin;
            v.y *= sin;

            return v;
        }

        return SteeringAgent.V2_ZERO;
    }
}

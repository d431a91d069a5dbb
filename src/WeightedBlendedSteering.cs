/*
 * Blends several steering algorithms by summing each one's output scaled by its weight, in both 3D
 * and 2D. Entries that refer to this component are skipped, which prevents direct self-recursion.
 * Weights are not normalised, so their sum scales the result.
 */
using UnityEngine;
using System.Collections.Generic;

public class WeightedBlendedSteering : ISteeringAlgorithm
{
    /// <summary>
    /// One list entry: an algorithm and the factor its output is multiplied by; it is serializable
    /// so it appears in the inspector list.
    /// </summary>
    [System.Serializable]
    public struct SteeringAndWeight
    {
        public ISteeringAlgorithm algorithm;
        public float weight;
    }

    public List<SteeringAndWeight> algorithms = new List<SteeringAndWeight>();

    public override Vector3 LinearSteering(SteeringAgent agent)
    {
        Vector3 total = ISteeringAlgorithm.V3_ZERO;

        if (algorithms.Count > 0)
        {
            for (int i = 0; i < algorithms.Count; ++i)
            {
                SteeringAndWeight steeringAndWeight = algorithms[i];

                if (steeringAndWeight.algorithm == this)
                {
                    continue;
                }

                float weight = steeringAndWeight.weight;
                Vector3 algorithmValue = steeringAndWeight.algorithm.LinearSteering(agent);
                // For example, (1, 0, 0) at weight 2 plus (0, 0, 1) at weight 0.5 gives (2, 0,
                // 0.5).
                total.x += algorithmValue.x * weight;
                total.y += algorithmValue.y * weight;
                total.z += algorithmValue.z * weight;
            }
        }

        return total;
    }

    public override Vector2 LinearSteering2D(SteeringAgent2D agent)
    {
        Vector2 total = ISteeringAlgorithm.V2_ZERO;

        if (algorithms.Count > 0)
        {
            for (int i = 0; i < algorithms.Count; ++i)
            {
                SteeringAndWeight steeringAndWeight = algorithms[i];

                if (steeringAndWeight.algorithm == this)
                {
                    continue;
                }

                float weight = steeringAndWeight.weight;
                Vector2 algorithmValue = steeringAndWeight.algorithm.LinearSteering2D(agent);
                // The same weighted sum, using each algorithm's 2D steering for the 2D agent.
                total.x += algorithmValue.x * weight;
                total.y += algorithmValue.y * weight;
            }
        }

        return total;
    }
}

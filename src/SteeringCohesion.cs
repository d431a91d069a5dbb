/*
 * Steers toward the average position of its live targets as a unit vector; destroyed targets are
 * removed first, and it returns zero when none remain.
 */
using UnityEngine;
using System.Collections.Generic;

public class SteeringCohesion : ISteeringAlgorithm
{
    public List<GameObject> targets = new List<GameObject>();

    public override Vector3 LinearSteering(SteeringAgent agent)
    {
        targets.RemoveAll(o => o == null);

        if (targets.Count == 0)
        {
            return V3_ZERO;
        }

        Vector3 final = new Vector3();

        foreach (GameObject i in targets)
        {
            final += i.transform.position;
        }

        final /= targets.Count;
        final -= agent.transform.position;
        // At the centroid itself, Normalize yields a zero vector.
        final.Normalize();

        return final;
    }
}

/*
 * Each frame, multiplies the agent's update factor by a 0-to-1 factor; two such components at 0.5
 * give 0.25 until the agent resets it to 1.
 */
using UnityEngine;

public class SteeringAgentFactorUpdater : MonoBehaviour
{
    [SerializeField]
    protected SteeringAgent agent;
    [SerializeField, Range(0f, 1f)]
    protected float factor = 1f;

    void Update () {
        agent.updateFactor *= factor;
    }

    void Reset()
    {
        if(agent == null)
        {
            agent = transform.root.GetComponentInChildren<SteeringAgent>();
        }
    }
}

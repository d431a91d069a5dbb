/*
 * Tests whether an agent moves faster than a threshold. It uses either the agent's own velocity or
 * a speed measured from this transform's frame-to-frame displacement. Update does the measuring
 * and runs only in the measured mode, because the enabled flag follows useRealMovement.
 */
using UnityEngine;

public class ConditionAgentSpeed : ICondition
{
    public bool useRealMovement;
    public bool considerStoppedAlso = true;
    public float threshold = 1f;
    public SteeringAgent agent;
    protected Vector3 lastPosition, lastSpeed;

	void Start ()
    {
	    if(agent == null)
        {
            agent = transform.root.GetComponentInChildren<SteeringAgent>();
        }

        enabled = useRealMovement;
	}

    public void UseRealMovement(bool _useRealMovement = false)
    {
        useRealMovement = _useRealMovement;
        enabled = useRealMovement;
    }

    public override bool Test()
    {
        if(useRealMovement)
        {
            // Squared lengths are compared, so a threshold of 2 passes for speeds above 2 units
            // per second.
            return lastSpeed.sqrMagnitude > threshold * threshold;
        }
        else if(considerStoppedAlso && agent.isStopped)
        {
            // A stopped agent fails whatever velocity it still stores.
            return false;
        }
        else
        {
            return agent.velocity.sqrMagnitude > threshold * threshold;
        }
    }

    void OnEnable()
    {
        if(useRealMovement)
        {
            lastPosition = transform.position;
        }

        lastSpeed = Vector3.zero;
    }

    void Update()
    {
        lastSpeed = (transform.position - lastPosition) / Time.deltaTime;
        lastPosition = transform.position;
    }
}

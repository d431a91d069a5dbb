/*
 * A transition fired by an explicit Trigger call rather than a condition; each call produces at
 * most one transition, on the next IsTriggered.
 */
using UnityEngine;

public class StateTransitionTriggerable : StateTransition
{
    protected bool triggered = false;

    void OnEnable () { }

	public override bool IsTriggered (State state)
    {
        if(triggered)
        {
            triggered = false;

            TransitionToTargetState(state);
            
            return true;
        }

        return false;
    }

    void OnDisable() { }

    public void Trigger ()
    {
       triggered = true;
    }
}

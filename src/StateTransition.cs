/*
 * Given the current state, IsTriggered checks the condition. When it passes, it disables that
 * state, runs the optional action, fires the animator trigger and enables the target state. The
 * condition is initialized and finalized as this component is enabled and disabled.
 */
using UnityEngine;

public class StateTransition : MonoBehaviour
{
    public ICondition condition;
    public IAction action;
    public State targetState;
    [HideInInspector]
    public int hashedTriggerName = 0;
    public Animator animator = null;
    protected ActionTriggerAnimatorController trigger;

    void OnEnable()
    {
        if(condition != null)
        {
            condition.InitializeCondition();
        }
    }

	public virtual bool IsTriggered(State state)
    {
        if(condition != null && condition.Test())
        {
            TransitionToTargetState(state);
            return true;
        }

        return false;
    }

    protected void TransitionToTargetState(State state)
    {
        if (state != null)
        {
            // The action runs only when a current state is given; the animator and target-state
            // steps run either way.
            state.enabled = false;

            if (action != null)
            {
                action.Act();
            }
        }

        if (animator != null)
        {
            animator.SetTrigger(hashedTriggerName);
        }

        if (targetState != null)
        {
            targetState.enabled = true;
        }
        else
        {
            Debug.LogError("[" + gameObject.name + "] StateTransition null targetState");
        }
    }

    void OnDisable()
    {
        if (condition != null)
        {
            condition.FinalizeCondition();
        }
    }
}

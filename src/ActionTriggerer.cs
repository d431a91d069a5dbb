/*
 * Passes the initialize, act and finalize calls to each action in its array, in array order, and
 * after acting also fires the UnityEvent listeners.
 */
using UnityEngine;
using UnityEngine.Events;

public class ActionTriggerer : IAction
{
    public UnityEvent actionEvents;
    public IAction[] actions = new IAction[0];

    public override void InitializeAction()
    {
        for (int i = 0; i < actions.Length; ++i)
        {
            actions[i].InitializeAction();
        }
    }

    public void ForceAct()
    {
        Act();
    }

    public override void Act()
    {
        for (int i = 0; i < actions.Length; ++i)
        {
            actions[i].Act();
        }

        // Invoked after the loop, so event listeners run only once every action in the array has
        // acted.
        actionEvents.Invoke();
    }

    public override void FinalizeAction()
    {
        for (int i = 0; i < actions.Length; ++i)
        {
            actions[i].FinalizeAction();
        }
    }
}

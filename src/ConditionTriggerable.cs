/*
 * Passes after Trigger is called. Without persist, the first Test consumes the pass; with persist,
 * the pass holds until InitializeCondition clears it.
 */
using UnityEngine;

public class ConditionTriggerable : ICondition
{
    public bool persist = false;
    protected bool hasBeenTriggered = false;

    public override void InitializeCondition()
    {
        hasBeenTriggered = false;
    }

    public override bool Test ()
    {
        if(hasBeenTriggered)
        {
            if(!persist)
            {
                hasBeenTriggered = false;
            }

            return true;
        }

        return false;
    }

    public void Trigger ()
    {
        hasBeenTriggered = true;
    }
}

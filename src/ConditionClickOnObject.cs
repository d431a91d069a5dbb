/*
 * Latches a click received through an OnClick message and reports it once: each Test returns the
 * flag and clears it.
 */
using UnityEngine;

public class ConditionClickOnObject : ICondition
{
    protected bool wasClicked = false;

    public override bool Test ()
    {
        bool result = wasClicked;
        wasClicked = false;
        return result;
    }

    public override void InitializeCondition()
    {
        wasClicked = false;
    }

    void OnClick()
    {
        wasClicked = true;
    }
}

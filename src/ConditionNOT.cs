/*
 * Inverts the wrapped condition's test and passes initialize and finalize to it unchanged.
 */
using UnityEngine;

public class ConditionNOT : ICondition
{
    public ICondition condition;

    public override bool Test()
    {
        return !condition.Test();
    }

    public override void InitializeCondition()
    {
        condition.InitializeCondition();
    }

    public override void FinalizeCondition()
    {
        condition.FinalizeCondition();
    }
}

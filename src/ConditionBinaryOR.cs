/*
 * Combines two conditions with short-circuit OR, so the second is not tested when the first
 * passes; initialize and finalize reach both.
 */
using UnityEngine;

public class ConditionBinaryOR : ICondition
{
    public ICondition firstCondition, secondCondition;

    public override bool Test()
    {
        return firstCondition.Test() || secondCondition.Test();
    }

    public override void InitializeCondition()
    {
        firstCondition.InitializeCondition();
        secondCondition.InitializeCondition();
    }

    public override void FinalizeCondition()
    {
        firstCondition.FinalizeCondition();
        secondCondition.FinalizeCondition();
    }
}

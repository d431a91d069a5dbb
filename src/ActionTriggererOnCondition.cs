using UnityEngine;

/// <summary>
/// Polls its condition every frame while enabled and acts on each frame it tests true.
/// </summary>
public class ActionTriggererOnCondition : ActionTriggerer
{
    public ICondition condition;

    public override void InitializeAction()
    {
        base.InitializeAction();

        // Enabling starts the per-frame polling, and OnEnable initializes the condition.
        enabled = true;
    }

    public override void FinalizeAction()
    {
        base.FinalizeAction();

        // Disabling stops polling, and OnDisable finalizes the condition.
        enabled = false;
    }

    void OnEnable()
    {
        if (condition != null)
        {
            condition.InitializeCondition();
        }
    }

    void Update()
    {
        if (condition.Test())
        {
            base.Act();
        }
    }

    public override void Act() { }

    void OnDisable()
    {
        if (condition != null)
        {
            condition.FinalizeCondition();
        }
    }
}

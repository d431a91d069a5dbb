/*
 * Passes once enough frame time has accumulated since the count was last reset.
 */
using UnityEngine;

public class ConditionWaitForSeconds : ICondition
{
    public float secondsToWait = 1.0f;
    public bool shouldRestartOnInitialize = true;
    protected float secondsSinceLastTime = 0f;

    public override bool Test()
    {
        // With restart-on-initialize, only InitializeCondition resets the count, so the test keeps
        // passing; otherwise each pass restarts the wait, and a 1-second wait passes about once
        // per second.
        if(secondsSinceLastTime >= secondsToWait)
        {
            if(!shouldRestartOnInitialize)
            {
                secondsSinceLastTime = 0f;
            }

            return true;
        }

        return false;
    }

    void Update()
    {
        secondsSinceLastTime += Time.deltaTime;
    }

    public override void InitializeCondition()
    {
        if(shouldRestartOnInitialize)
        {
            secondsSinceLastTime = 0f;
        }
    }
}

/*
 * Runs the inherited act when the object is enabled, either at once or after a delay measured in
 * real or in-game time; with playOnDisable set, it acts when the object is disabled instead.
 */
using System.Collections;
using UnityEngine;

public class ActionTriggererOnEnable : ActionTriggerer
{
    public bool playOnDisable = false;
    public float delay = 0f;

    [SerializeField]
    protected bool useInGameTimeToWait;

    protected float timeToAct = float.MaxValue;

    void OnEnable ()
    {
        if(!playOnDisable)
        {
            // A delay at or below float.Epsilon counts as zero, so the action runs in the same
            // frame as the enable.
            if(delay <= float.Epsilon)
            {
                Act();
            }
            else
            {
                // Stopping by name first means a quick disable and re-enable never leaves two
                // pending waits that would each act.
                StopCoroutine("WaitToAct");
                StartCoroutine("WaitToAct", delay);
            }
        }
    }

    protected IEnumerator WaitToAct(float delay_)
    {
        if(useInGameTimeToWait)
        {
            yield return Yielders.WaitForInGameTime(delay_);
        }
        else
        {
            yield return Yielders.Seconds(delay_);    
        }

        Act();
    }

    void OnDisable()
    {
        if(playOnDisable)
        {
            Act();
        }
    }
}

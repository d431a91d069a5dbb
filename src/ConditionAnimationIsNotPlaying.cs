/*
 * Passes while the Animation component is idle, searching under the root when none is assigned; if
 * no component is found, it fails.
 */
using UnityEngine;

public class ConditionAnimationIsNotPlaying : ICondition
{
    public Animation animationToCheck;

    void Start()
    {
        if(animationToCheck == null)
        {
            animationToCheck = transform.root.GetComponentInChildren<Animation>();
        }
    }

    public override bool Test ()
    {
        if(animationToCheck != null)
        {
            return !animationToCheck.isPlaying;
        }

        return false;
    }
}

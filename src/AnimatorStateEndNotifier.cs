/*
 * Sends OnAnimationEnded to the animator's root object once per state entry, when the state's
 * normalized time first reaches one.
 */
using UnityEngine;

public class AnimatorStateEndNotifier : StateMachineBehaviour
{
    protected bool notify = true;

    public override void OnStateEnter( Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        notify = true;
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (!notify)
        {
            return;
        }
        if (stateInfo.normalizedTime >= 1)
        {
            animator.transform.root.SendMessage("OnAnimationEnded", SendMessageOptions.DontRequireReceiver);
            // Cleared so that a looping state, whose normalized time keeps growing past one,
            // doesn't resend every frame.
            notify = false;
        }
    }
}

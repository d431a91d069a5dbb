using UnityEngine;

/// <summary>
/// An action that sets a trigger on an animator.
/// </summary>
public class ActionTriggerAnimatorController : IAction
{
    public Animator animator;
    public string triggerName;

    public override void Act()
    {
        if (animator != null && animator.isActiveAndEnabled)
        {
            animator.SetTrigger(triggerName);
        }
    }
}

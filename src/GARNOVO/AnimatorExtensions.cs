using UnityEngine;

namespace GARNOVO
{
    /// <summary>
    /// Animator helpers.
    /// </summary>
    public static class AnimatorExtensions
    {
        /// <summary>
        /// Makes the animator run the given override controller; a null one or the one already
        /// running changes nothing.
        /// </summary>
        public static void OverrideRuntimeController(this Animator animator, AnimatorOverrideController controller)
        {
            if (controller != null && animator.runtimeAnimatorController != controller)
            {
                animator.runtimeAnimatorController = controller;
            }
        }
    }
}

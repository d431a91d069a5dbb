/*
 * Plays an end-of-level animation. On Start it subscribes to the level manager's goal result
 * event. When a result arrives, it fires the victory trigger on success or the generic trigger on
 * any other completion type, and each of these is gated by its own flag. The subscription is
 * removed in OnDestroy only if a manager instance is still available.
 */
using UnityEngine;

/// <summary>
/// Make an animator to play a certain animation the the level ends with victory or loss.
/// </summary>
public class LevelEndedAnimator : MonoBehaviour
{
    [SerializeField]
    protected Animator animator;
    [SerializeField]
    protected bool triggerLoss = false;
    [SerializeField]
    protected bool triggerVictory = true;

    private void Start()
    {
        LevelManager levelManager = LevelManager.instance;
        if (levelManager != null)
        {
            levelManager.goalResultListeners += OnLevelEnded;
        }
    }

    private void OnDestroy()
    {
        if (LevelManager.instanceAvailable)
        {
            LevelManager levelManager = LevelManager.instance;
            levelManager.goalResultListeners -= OnLevelEnded;
        }
    }

    protected void OnLevelEnded(LevelManager levelManager, LevelManager.CompletionType completionType = LevelManager.CompletionType.SUCCESS)
    {
        // No trigger is set on a missing or inactive animator, so a result that arrives while the
        // object is disabled is dropped, not queued.
        if (animator == null || !animator.isActiveAndEnabled) return;

        // Every completion type other than SUCCESS counts as a loss here.
        bool victory = completionType == LevelManager.CompletionType.SUCCESS;
        if (victory && triggerVictory)
        {
            animator.SetTrigger(HashedParameters.TR_VICTORY);
        }
        if (!victory && triggerLoss)
        {
            animator.SetTrigger(HashedParameters.TR_GENERIC);
        }
    }
}

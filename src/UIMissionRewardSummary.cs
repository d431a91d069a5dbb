/*
 * Base for reward summary panels that play a loading animation for a reward and then tell a
 * MissionRewardSummaryInterface to confirm it. Subclasses provide the loading itself through
 * ShowRewardAssigmentUI, report completion through isLoaded and can jump to the end through
 * InternalSkipRewardLoading.
 */
using UnityEngine;
using TMPro;
using GARNOVO;

public abstract class UIMissionRewardSummary : MonoBehaviour 
{
    // player variables
    [HideInInspector]
    public PlayerActionManager player;

	// delegate for callback
	public MissionRewardSummaryInterface summaryDelegate;

	public Animator animator;

	public abstract void ShowRewardAssigmentUI(bool isRewardForPerfectScore);

	protected abstract void InternalSkipRewardLoading();
	public abstract bool isLoaded { get; }

	protected bool isExtraReward = false;

	public virtual void ShowUI(bool isExtraReward_ = false)
	{
		isExtraReward = isExtraReward_;
        if (animator != null)
		{
			animator.SetTrigger(HashedParameters.TR_SHOW);
			animator.SetBool(HashedParameters.B_PERFECT, isExtraReward);
		}
	}

    public virtual void HideUI()
    {
        if (animator != null)
        {
			animator.SetTrigger(HashedParameters.TR_HIDE);
        }
    } 

	// called by animator's end of animation
	public void OnAnimationEnded()
	{
		OnRewardAssigmentUIDone();
	}

    /// <summary>
    /// Returns true if loading had already finished. Otherwise it asks the subclass to skip to the
    /// end and returns false, so the caller can tell a first skip from a press after loading is
    /// done.
    /// </summary>
    public bool SkipRewardLoading()
    {
        bool result = isLoaded;

        if (!isLoaded)
            InternalSkipRewardLoading();

        return result;
    }

    public virtual void OnRewardAssigmentUIDone()
    {
        if (summaryDelegate != null)
        {
            summaryDelegate.ConfirmReward();
        }
    }

	/// <summary>
	/// Unlike OnRewardAssigmentUIDone, this also tells the delegate the reward sequence has ended,
	/// after confirming the reward.
	/// </summary>
	public void OnRewardAssignmentUIEnded()
	{
        if (summaryDelegate != null)
        {
            summaryDelegate.ConfirmReward();
            summaryDelegate.OnRewardEnded();
        }
	}

}

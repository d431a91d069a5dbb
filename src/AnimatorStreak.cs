/*
 * Activates this object at a given position and fires the animator's generic trigger, then passes
 * itself to the stored callback when AnimationFinished is called.
 */
using UnityEngine;
using System;

public class AnimatorStreak : MonoBehaviour {

	public Animator animator;
	
	protected Action<AnimatorStreak> callOnEnd;

	public void Play(Vector3 position, Action<AnimatorStreak> callOnEnd_)
	{
		if(animator == null)
		{
			return;
		}

		this.gameObject.SetActive(true);

		this.callOnEnd = callOnEnd_;
		transform.position = position;

		animator.SetTrigger(HashedParameters.TR_GENERIC);
	}

	public void AnimationFinished()
	{
		if(callOnEnd != null)
		{
			callOnEnd(this);
		}
	}
}

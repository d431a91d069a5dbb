/*
 * Shows a remaining time in a label and tells an animator when it falls below timeLowThreshold.
 * Setting timeLeft clamps the value at zero, formats it, and sets the animator flag only while the
 * object is active. OnEnable reapplies the flag to cover values set while inactive, and OnDisable
 * shows a dash.
 */
using UnityEngine;

public class CountDownUI : MonoBehaviour
{
	[Tooltip("Shows the countdown")]
	[SerializeField]
	protected UILabel timeLabel;

	[Tooltip("Animator for the time labels")]
	[SerializeField]
	protected Animator timeAnimator;

	[Tooltip("Under this amount of seconds, the UI changes to reflect few seconds left to escape")]
	[SerializeField]
	protected float timeLowThreshold = 10f;

	/// <summary>
	/// Stays -1 until first set. Every later value is clamped to zero or more.
	/// </summary>
	protected float mTimeLeft = -1f;

	public float timeLeft
	{
		get
		{
			return mTimeLeft;
		}
		set
		{
			mTimeLeft = Mathf.Max(0f, value);
			if (timeLabel != null)
			{
				timeLabel.text = StringUtils.TimeToMMSSss(mTimeLeft);
			}
			if (timeAnimator != null && base.gameObject.activeInHierarchy)
			{
				timeAnimator.SetBool(HashedParameters.B_LOW, timeLeft < timeLowThreshold);
			}
		}
	}

	private void OnEnable()
	{
		if (timeAnimator != null)
		{
			timeAnimator.SetBool(HashedParameters.B_LOW, timeLeft < timeLowThreshold);
		}
	}

	private void OnDisable()
	{
		if (timeLabel != null)
		{
			timeLabel.text = "-";
		}
	}
}

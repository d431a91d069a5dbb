/*
 * Counts a money label up from 0 to moneyToShow over secondsToShowTheMoney seconds of unscaled
 * time, with a loading sound and a loading animator flag during the count. When the time passes,
 * the label shows the full amount and the base callback confirms the reward. StartCountDown starts
 * the count; InternalSkipRewardLoading makes the next frame finish it.
 */
using UnityEngine;
using TMPro;
using GARNOVO.FMODExtensions;
using GARNOVO;

public class UIMoneyRewardSummary : UIMissionRewardSummary
{
    protected bool performCountDown;

    public UILabel moneyLabel;

    [SerializeField]
    protected FMODEventWrapper loadingEvent;

    // how much time it takes for money to be fully shown
    public float secondsToShowTheMoney = 2f;
	/// <summary>
	/// Starts at -1, so isLoaded reports false until a count has run its full length.
	/// </summary>
	protected float currentTime = -1f;

    // how much money to show
    [HideInInspector]
    public int moneyToShow = 200;

    protected void Awake()
    {
        loadingEvent.Initialize(transform);
    }

    protected void OnDestroy()
    {
        if (loadingEvent != null)
        {
            loadingEvent.Stop();
        }
    }

    private void Update()
    {
        if (!performCountDown)
            return;
		
		currentTime += Time.unscaledDeltaTime;
		// Lerp clamps its factor to 0..1. With moneyToShow 200 and 2 seconds, at 0.5 s the factor
		// is 0.25 and the label reads 50; at 0.51 s, 51.
		int currentCount = Mathf.CeilToInt(Mathf.Lerp(0f, moneyToShow, currentTime/secondsToShowTheMoney));
		
        // Strictly greater than, so the frame that crosses the limit shows the exact amount and
        // calls OnRewardAssigmentUIDone once, because performCountDown is cleared first.
        if (currentTime > secondsToShowTheMoney)
		{
			performCountDown = false;
			currentCount = moneyToShow;

			// end time reached, call callback
			OnRewardAssigmentUIDone();
		}

		if (moneyLabel != null)
		{
			moneyLabel.text = string.Format("${0}", currentCount);
		}
    }

    public void StartCountDown()
    {
        performCountDown = true;
		currentTime = 0f;
    }

	public override void OnRewardAssigmentUIDone()
	{
        if (animator != null)
            animator.SetBool(HashedParameters.B_LOADING, false);

        loadingEvent.Stop();

        base.OnRewardAssigmentUIDone();
	}

    public override void ShowRewardAssigmentUI(bool isRewardForPerfectScore)
    {
        if (animator != null)
            animator.SetBool(HashedParameters.B_LOADING, true);

        // Starts the sound and resets the timer, but does not set performCountDown, so the label
        // only counts once StartCountDown is called.
        loadingEvent.Start(false);
		currentTime = 0f;
    }

    /// <summary>
    /// True once currentTime reaches secondsToShowTheMoney, so before any count (currentTime -1) or
    /// mid-count it is false.
    /// </summary>
    public override bool isLoaded
    {
        get 
        {
            if (currentTime < secondsToShowTheMoney)
                return false;
			
            return true;   
        }
    }

    protected override void InternalSkipRewardLoading()
    {
        if (currentTime > secondsToShowTheMoney)
            return;

        performCountDown = true;
        // Puts the timer one second past the limit so the next Update passes the greater-than
        // check, shows the full amount and finishes.
        currentTime = secondsToShowTheMoney + 1f;
    }
}

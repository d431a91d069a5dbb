/*
 * Animates a score count-up and the proportional health and money rewards with a three-state FSM
 * driven by unscaled time. ShowRewardAssigmentUI moves from Idle to Counting. Counting raises the
 * displayed count at countSpeed per second, updates the slider and labels, and plays a sound
 * whenever a reward value changes. Reaching the score, or a skip, moves to CountFinished, which
 * writes the final values and reports the reward done.
 */
using UnityEngine;
using GARNOVO;
using GARNOVO.Math;
using GARNOVO.FMODExtensions;



public class UIResultRewardSummary : UIMissionRewardSummary
{
    [HideInInspector]
    public int score;
    [HideInInspector]
    public MissionReward_Result.Reward reward;
    [HideInInspector]
    public string scoreName;

    protected int currentCount;

    [SerializeField]
    protected FMODEventWrapper moneyChangedEvent;
    protected int prevMoney;

    [SerializeField]
    protected FMODEventWrapper healthChangedEvent;
    protected int prevHealth;

    [SerializeField]
    protected FMODEventWrapper endEvent;

    [SerializeField]
    protected UIProgressBar scoreSlider;
    [SerializeField]
    protected UILabel healthRewardLabel;
    [SerializeField]
    protected UILabel moneyRewardLabel;
    [SerializeField]
    protected UILabel scoreNameLabel;
    [SerializeField]
    protected float countSpeed = 2f;

    public const int State_Idle = 0;
    public const int State_Counting = 1;
    public const int State_CountFinished = 2;

    protected FSM fsm;

	void Awake()
	{
		// The FSM must exist before ShowRewardAssigmentUI or a skip call TransitionTo on it.
		fsm = new FSM();
		fsm.AddState (State_Idle, Idle, false);
		fsm.AddState (State_Counting, CountingScore, false);
        fsm.AddState (State_CountFinished, CountFinished, false);
		fsm.Setup (State_Idle);

        moneyChangedEvent.Initialize(transform);
        healthChangedEvent.Initialize(transform);
        endEvent.Initialize(transform);
    }
    void OnDisable()
    {
        moneyChangedEvent.Stop();
        healthChangedEvent.Stop();
        endEvent.Stop();
    }
    void Update()
    {
        fsm.Update(Time.unscaledDeltaTime);
    }

    void Idle(bool changedState, float timeInState, float deltaTime)
	{
        if (changedState)
        {
            if (healthRewardLabel != null)
            {
                healthRewardLabel.text = string.Empty;
            }
            if (moneyRewardLabel != null)
            {
                moneyRewardLabel.text = string.Empty;
            }
            if (scoreSlider != null)
            {
                scoreSlider.value = 0f;
            }
        }

	}
	void CountingScore(bool changedState,float timeInState,float deltaTime)
	{
		if (changedState)
		{
			// Resetting the previous values makes the first nonzero health or money value play its
			// change sound.
			currentCount = 0;
            prevMoney = 0;
            prevHealth = 0;
			if (animator != null)
			{

				animator.SetBool (HashedParameters.B_LOADING, true);
			}

		}
		else
		{
			// A zero score finishes at once and also avoids dividing by zero in the reward ratio
			// below.
			if (score == 0)
			{
                fsm.TransitionTo(State_CountFinished);
                return;
            }


			// The count grows linearly with time in state; countSpeed 2 after 3.7 seconds gives
			// about 7.
			currentCount = GARNOVO.Math.Math.FloorToIntNoCheckShort(timeInState * countSpeed);
			if (currentCount >= score)
			{
				
				fsm.TransitionTo(State_CountFinished);
				return;
			}
			if (animator != null)
			{
				animator.SetBool (HashedParameters.B_PERFECT, currentCount >= 100);
			}

            // The slider treats 100 as full: a count of 50 gives 0.5, and anything past 100 clamps
            // to 1.
            float scoreRatio = Mathf.Clamp01(currentCount / 100f);
            if (scoreSlider != null)
            {
                scoreSlider.value = scoreRatio;
            }
            // Rewards scale against the actual score, not 100: with score 80, a count of 40 is
            // ratio 0.5, and a health reward of 100 shows 50.
            float scoreRatio2 = (currentCount / (float)score);

            if (healthRewardLabel != null)
            {
                int health = HealthForScoreRatio(scoreRatio2);
                if (health != prevHealth)
                {
                    prevHealth = health;
                    healthChangedEvent.Start(false);
                }
				healthRewardLabel.text = StringUtils.FormatIntForUI(health);
			}
            if (moneyRewardLabel != null)
            {
                int money = MoneyForScoreRatio(scoreRatio2);
                if (money != prevMoney)
                {
                    prevMoney = money;
                    moneyChangedEvent.Start(false);
                }
				moneyRewardLabel.text = StringUtils.FormatIntForUI(money);
			}

		}
	}
	void CountFinished(bool changedState,float timeInState,float deltaTime)
	{
		if (changedState)
		{
            endEvent.Start(false);

            // Final slider position uses the real score. B_PERFECT is true only for a score of 100
            // or more.
            float scoreRatio = Mathf.Clamp01(score / 100f);
            if (scoreSlider != null)
            {
                scoreSlider.value = scoreRatio;
            }
            if (scoreNameLabel != null)
            {
                scoreNameLabel.text = scoreName;
            }

			if (healthRewardLabel != null)
			{
				// The final labels always show the full reward at ratio 1, whatever the score.
				healthRewardLabel.text = StringUtils.FormatIntForUI(HealthForScoreRatio(1f));
			}
			if (moneyRewardLabel != null)
			{
				moneyRewardLabel.text = StringUtils.FormatIntForUI(MoneyForScoreRatio(1f));
			}
			if (animator != null)
			{
				animator.SetBool (HashedParameters.B_PERFECT, scoreRatio >= 1f);
				animator.SetBool (HashedParameters.B_LOADING, false);
			}
			OnRewardAssigmentUIDone();

		}
	}

    /// <summary>
    /// Truncates toward the lower integer: ratio 0.5 with a health reward of 7 gives 3.
    /// </summary>
    protected int HealthForScoreRatio(float scoreRatio)
    {
        return Mathf.FloorToInt(scoreRatio * (float)reward.health);
    }
    protected int MoneyForScoreRatio(float scoreRatio)
    {
		return Mathf.FloorToInt(scoreRatio *  (float)reward.money);
    }

	public override void ShowRewardAssigmentUI(bool isRewardForPerfectScore)
	{
		fsm.TransitionTo (State_Counting);
	}

    public override bool isLoaded
    {
        get
        {
            // A missing FSM, as before Awake, counts as loaded.
            return fsm == null || fsm.state == State_CountFinished;
        }
    }
    #region implemented abstract members of MissionRewardSummary

    /// <summary>
    /// A skip jumps to the final state, whose entry step writes the final values and calls
    /// OnRewardAssigmentUIDone.
    /// </summary>
    protected override void InternalSkipRewardLoading ()
    {
        fsm.TransitionTo(State_CountFinished);
	}

    #endregion
}

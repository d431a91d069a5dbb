/*
 * Shows a player's money and level progress on labels and sliders. The player setter moves the
 * money-picked subscription to the new player and seeds the stored level span. Each money event
 * fires the animator trigger and refreshes the display through UpdateUI. Clearing the player on
 * destroy removes the subscription.
 */
using UnityEngine;

public class MoneyUI : MonoBehaviour
{
    public PlayerActionManager player 
    {
        get 
        {
            return mPlayer;
        }
        set 
        {
            if (mPlayer != null)
            {
                mPlayer.moneyListeners -= OnMoneyPicked;
            }
            
            mPlayer = value;
            
            if (mPlayer != null)
            {
                mPlayer.moneyListeners += OnMoneyPicked;

                // previousXPNextLevel holds the XP span of the level last shown: next-level XP
                // minus previous-level XP. Every assignment replaces zero with 1, so it is never
                // zero as a divisor.
                previousXPNextLevel = player.xpNextLevel - player.xpPreviousLevel;
                if (previousXPNextLevel == 0)
                {
                    previousXPNextLevel = 1;
                }
            }
            
            UpdateUI();
        }
    }

    protected PlayerActionManager mPlayer;

    protected bool    triggerEnabled = true;

    public UISliderWrapper walletSlider;
    public UILabel walletLabel;

    public UISliderWrapper xpSlider;
    public UILabel xpLabel;

    public Animator moneyAnimator;

    protected int previousXPNextLevel = 1;

//------------------------------------------------------------------------
    void Start()
    {
        // Falls back to an Animator on the same GameObject when none is assigned.
        if (moneyAnimator == null)
        {
            moneyAnimator = GetComponent<Animator>();
        }
    }

//------------------------------------------------------------------------
    void OnDestroy()
    {
        player = null;
    }

//------------------------------------------------------------------------
    void OnEnable()
    {
        triggerEnabled = true;
    }
//------------------------------------------------------------------------
    protected void OnMoneyPicked(PlayerActionManager player, int amount)
    {
        if (moneyAnimator != null && moneyAnimator.isActiveAndEnabled)
        {
            moneyAnimator.SetTrigger(HashedParameters.TR_GENERIC);
        }

        UpdateUI();
    }

//------------------------------------------------------------------------
    void UpdateUI()
    {
        // These defaults leave the labels at 0 and both sliders at 0 when there is no player.
        int money = 0;
        int xpNextLevel = 1;

        int restXpCurrentLevel = 0;
        int deltaXpLevels = 1;

        if (player != null)
        {
            money = player.totalMoney;
            xpNextLevel = player.xpNextLevel;

            restXpCurrentLevel = player.xp - player.xpPreviousLevel;
            deltaXpLevels = player.xpNextLevel - player.xpPreviousLevel;
        }

        if (walletLabel != null)
        {
            walletLabel.text = money.ToString();
        }

        if (walletSlider != null)
        {
            // The wallet slider shows money as a fraction of the next level's XP threshold; for
            // example, 50 money with xpNextLevel 200 gives 0.25.
            walletSlider.value = (float)money / (float)xpNextLevel;
        }

        if (xpLabel != null)
        {
            xpLabel.text = restXpCurrentLevel.ToString();
        }

        if (xpSlider != null)
        {
            // Progress is divided by the stored span, not the current one. When the span changes,
            // the integer quotient of new span over old span is added once and the new span is
            // stored. Example: old span 100, new span 150, 30 XP into the level gives 0.3 + 1 =
            // 1.3 this time, then 30 / 150 = 0.2 on later calls.
            float value = (float)restXpCurrentLevel / (float)previousXPNextLevel;
            if (deltaXpLevels != previousXPNextLevel)
            {
                value += Mathf.FloorToInt(deltaXpLevels / previousXPNextLevel);
                previousXPNextLevel = deltaXpLevels == 0 ? 1 : deltaXpLevels;
            }

            xpSlider.value = value;
        }
    }
}

/*
 * Shows the remaining lives and the first player's icon for a few seconds, then hides itself and
 * pops the UI stack. OnEnable decides whether to show anything at all. ShowLives fills the texts
 * and icon and sets the hide deadline, and Update hides the UI once that deadline passes. HideUI
 * either plays the hide animation or pops the stack at once. The UGUI and NGUI targets are all
 * optional and are filled only when set.
 */
using UnityEngine;
using GARNOVO;
using TMPro;
using Text = UnityEngine.UI.Text;
using Image = UnityEngine.UI.Image;

public class ShowRemainingLivesUI : MonoBehaviour
{
    [SerializeField]
    protected Animator animator;
    [SerializeField]
    protected Image playerImage;
    [SerializeField]
    protected UISprite playerSprite;
    [SerializeField]
    protected TextMeshProUGUI livesText;
    [SerializeField]
    protected UILabel livesLabel;
    protected Text text;

    [Tooltip("Not only at the start")]
    [SerializeField]
    protected bool showAlways = false;

    protected float timeToHide;
    [SerializeField]
    protected float secondsToShow = 3f;

    [Tooltip("Shows one over the actual amount, to show the amount decreasing")]
    [SerializeField]
    protected bool showExtraLifeAtStart = true;

    void OnEnable()
    {
        // The deadline starts at now, so if nothing is shown below, Update hides the UI on the
        // next frame whenever secondsToShow is positive.
        timeToHide = Time.time;
        MissionManager missionManager = MissionManager.instance;
        // A Pending last result is treated as a restart, which also fires the count-change
        // trigger.
        bool missionRestart = missionManager.LastMissionResult() == Mission.State.Pending;
        if (showAlways || missionRestart)
        {
            ShowLives(missionRestart);
        }
    }

    public void ShowLives(bool countChanged = false)
    {
        if (livesLabel != null || livesText != null)
        {
            // With showExtraLifeAtStart, 2 lives left shows "3" here, while UpdateLivesCount
            // writes the real "2".
            string livesLeft = StringUtils.IntToString(CharacterDataManager.instance.LivesLeft() + (showExtraLifeAtStart ? 1 : 0));
            if (livesLabel != null)
            {
                livesLabel.text = livesLeft;
            }

            if (livesText != null)
            {
                livesText.text = livesLeft;
            }
        }

        if (playerSprite != null || playerImage != null)
        {
            // The icon always comes from player 1.
            PlayerActionManager playerManager = PlayerActionManager.GetPlayerForID(1);
            if (playerManager != null)
            {
                CharacterAppearanceManager appearanceManager = playerManager.appearanceManager;
                if (appearanceManager != null)
                {
                    if (playerSprite != null)
                    {
                        playerSprite.spriteName = appearanceManager.iconSpriteName;
                    }
                    if (playerImage != null)
                    {
                        playerImage.sprite = appearanceManager.iconSprite;
                    }
                }
            }
        }
        // Each call moves the deadline forward, so showing again extends how long the UI stays up.
        timeToHide = Time.time + secondsToShow;
        if (animator != null)
        {
            animator.SetBool(HashedParameters.B_SHOW, true);
            if (countChanged)
            {
                animator.SetTrigger(HashedParameters.TR_GENERIC);
            }
        }
    }

    public void UpdateLivesCount()
    {
        if (livesLabel != null || livesText != null)
        {
            string livesLeft = StringUtils.IntToString(CharacterDataManager.instance.LivesLeft());
            if (livesLabel != null)
            {
                livesLabel.text = livesLeft;
            }

            if (livesText != null)
            {
                livesText.text = livesLeft;
            }
        }   
    }

	void Update () 
    {
        // A secondsToShow of zero or less keeps the UI up until HideUI is called.
        if (secondsToShow > 0f && timeToHide < Time.time)
        {
            HideUI();
        }
	}

    public void HideUI()
    {
        // Disabling the component stops Update, so the deadline check triggers HideUI only once
        // per showing.
        enabled = false;
        if (animator != null)
        {
            animator.SetBool(HashedParameters.B_SHOW, false);
        }
        else
        {
            // Without an animator there is no hide animation, so the stack is popped right away.
            OnAnimationEnded();
        }
    }

    public void OnAnimationEnded()
    {
        // Pops whatever UI is on top of the stack at that moment.
        UIStack.instance.Pop();
    }

    public void LoadDefaultLevel()
    {
        MissionManager.instance.LoadDefaultLevel();
    }
}

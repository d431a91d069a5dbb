/*
 * Mission reward that lets the player pick one perk under a countdown. ShowRewardAssigmentUI
 * instantiates the selection prefab once, fills it with either perksToShow or a random draw from
 * PerksManager, and registers itself as the selection delegate. Update first counts down an input
 * lock, then runs the selection timer; on timeout it forces the current choice. OnSelectionDone
 * grants the perk through rewardSkill only for the first selection, then ends the reward UI after
 * 0.8 seconds.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using GARNOVO;

public class UIPerkRewardSummary: UIMissionRewardSummary, PerkSelectionUIInterface
{
	public GameObject skillSelectionPrefab;
	protected PerkSelectionUI perkSelectionUI;

    [SerializeField]
    protected GenericPerk.PerkCategory perkCategory;
    [HideInInspector]
    public GenericPerk[] perksToShow;
    [HideInInspector]
    public int numberOfPerksToShow = 3;
    /// <summary>
    /// Serves both as isLoaded and as a one-shot guard. It is true while the UI is being built,
    /// cleared once perks are shown, and set again by the first selection.
    /// </summary>
    protected bool perkSelected;
    [HideInInspector]
    public MissionReward_Skill rewardSkill;

    public float secondsToSelect = 20;
    public float timeLowThreshold = 5f;

    /// <summary>
    /// Counts up in unscaled seconds and is reset to 0 when perks are shown. A negative value or a
    /// non-positive secondsToSelect stops the timer.
    /// </summary>
    protected float currentTime;
    public Animator timeAnimator;
    public UILabel timeLabel;

    protected static readonly int hashed_B_TimeLow = Animator.StringToHash("B_TimeLow");

    [SerializeField]
    protected PlayerActionManager.PlayerScope perkScope = PlayerActionManager.PlayerScope.Character;

    /// <summary>
    /// While positive, both controllers are kept non-interactive. Update unlocks them when the
    /// value crosses zero, and OnPerksShown sets it again to 0.5.
    /// </summary>
    [Tooltip("Seconds before the player can interact, to avoid skipping them")]
    [SerializeField]
    protected float timeBeforeInteraction = 1f;
    [SerializeField]
    protected UIControllerNavigable menuController;
    protected UIControllerNavigable perkMenuController;

    void Start()
    {
        if (menuController == null)
        {
            menuController = GetComponent<UIControllerNavigable>();
        }
        if (timeBeforeInteraction > 0)
        {
            if (menuController != null)
            {
                menuController.stopInteraction = true;
            }
            if (perkMenuController != null)
            {
                perkMenuController.stopInteraction = true;
            }
        }
    }
    void Update()
    {
        if (timeBeforeInteraction > 0)
        {
            timeBeforeInteraction -= Time.unscaledDeltaTime;
            if (timeBeforeInteraction <= 0f)
            {
                if (menuController != null)
                {
                    menuController.stopInteraction = false;
                }
                if (perkMenuController != null)
                {
                    perkMenuController.stopInteraction = false;
                }
            }
        }
        // Once this returns, the remaining lines of Update are skipped; the interaction countdown
        // above still runs.
        if (currentTime < 0f || secondsToSelect <= 0f)
        {
            return;
        }
        currentTime += Time.unscaledDeltaTime;

        // With secondsToSelect 20, the first frame past 20 s shows "0.0", forces the selection and
        // disables this component, which also stops further Update calls.
        if (currentTime > secondsToSelect)
        {
            if (timeLabel != null)
            {
              timeLabel.text = string.Format("{0:0.0}", 0f);

            }
            ForceCurrentSelection();
            enabled = false;
        }
        else
        {
            // Remaining time: at 16.3 s out of 20, this shows "3.7" and sets B_TimeLow because 3.7
            // is under the 5-second threshold.
            float t = (secondsToSelect-currentTime);
            if (timeLabel != null)
            {
                timeLabel.text = string.Format("{0:0.0}", t);

            }
            if (timeAnimator != null)
            {
                timeAnimator.SetBool(hashed_B_TimeLow, t < timeLowThreshold);
            }
        }

    }
    protected void ForceCurrentSelection()
    {
        if (perkSelectionUI != null)
        {
            perkSelectionUI.ForceCurrentSelection();
        }
    }

	public override void ShowRewardAssigmentUI(bool isRewardForPerfectScore)
	{
        
        perkSelected = true;

		// With no player there is nothing to choose, so the reward finishes at once.
		if (player == null)
		{
			OnRewardAssigmentUIDone();
			return;
		}

		if (perkSelectionUI == null)
		{
			GameObject selectionObject = GameObjectUtils.Instantiate(skillSelectionPrefab, true, transform);
			selectionObject.transform.localScale = Vector3.one;
			selectionObject.transform.localPosition = Vector3.zero;
			perkSelectionUI = selectionObject.GetComponent<PerkSelectionUI>();

            if (menuController != null)
            {
                // The child controller copies the current lock state, so it stays blocked until
                // the interaction countdown releases both controllers.
                perkMenuController = selectionObject.GetComponent<UIControllerNavigable>();
                if (perkMenuController != null)
                {
                    perkMenuController.stopInteraction = menuController.stopInteraction;
                }
            }
        }

		if (perkSelectionUI != null)
		{
			perkSelectionUI.selectionDelegate = this;
            // An explicit list is paired with this player's current levels. Otherwise
            // numberOfPerksToShow perks are drawn by category and scope.
            if (perksToShow != null && perksToShow.Length > 0)
            {
                List<Pair<GenericPerk, int>> perkList = new List<Pair<GenericPerk, int>>(perksToShow.Length);
                PerksManager pM = PerksManager.instance;
                foreach (GenericPerk perk in perksToShow)
                {
                    int level = pM.PerkLevelForPlayer(perk, player.playerID);
                    perkList.Add(new Pair<GenericPerk, int>(perk, level));
                }
                perkSelectionUI.ShowPerksForPlayer(player, perkList, OnPerksShown);
            }
            else
            {
                List<Pair<GenericPerk, int>> perkList = PerksManager.instance.SelectRandomPerksForPlayer(player, numberOfPerksToShow, perkCategory, perkScope);

                perkSelectionUI.ShowPerksForPlayer(player, perkList, OnPerksShown);
            }
			// Locks this object's menu after the perks are laid out. It is unlocked again by the
			// Update countdown that OnPerksShown restarts after the reveal delay.
			UIControllerNavigable menu = GetComponent<UIControllerNavigable>();
			if (menu != null)
			{
				menu.stopInteraction = true;
			}
		}
        // Selection is open from here on, and the countdown starts at zero.
        perkSelected = false;
        currentTime = 0f;
    }
    /// <summary>
    /// Runs after perk count times waitTimePerPerk of real time. It gives half a second more before
    /// input unlocks, so the reveal cannot be skipped by a held button.
    /// </summary>
    protected void OnPerksShown()
    {
        timeBeforeInteraction = 0.5f;
    }

    public override bool isLoaded
    {
        get
        {
            return perkSelected;
        }
    }
    #region implemented abstract members of MissionRewardSummary

    protected override void InternalSkipRewardLoading ()
    {

    }

    #endregion

    public void OnSelectionDone(PerkSelectionUI ui, GenericPerk perk)
    {
        // A click and a timeout can both reach this; only the first one grants the perk.
        if (perkSelected)
        {
            return;
        }
        perkSelected = true;
        if (rewardSkill != null)
        {
            rewardSkill.GrantSkill(perk);
        }
        // Waits 0.8 seconds of real time before ending, leaving room for the chosen entry's
        // animation.
        StartCoroutine(WaitAndCall(0.8f, () =>
        {

            OnRewardAssignmentUIEnded();
        }
                       ));
    }
    protected IEnumerator WaitAndCall(float seconds, Action callOnEnd_)
    {
        yield return StartCoroutine(Yielders.WaitForRealTime(seconds));
        if (callOnEnd_ != null)
        {
            callOnEnd_();
        }
    }

}

/*
 * Shows one mission's name, a state-dependent description, accept/cancel buttons and reward icons,
 * and sends the player's choice to a UIMissionDescriptionDelegate. Assigning the mission property
 * rebuilds the UI through UpdateUI, which picks texts, buttons and reward visibility from the
 * mission state. While the component is enabled it listens to every UserInput in the
 * UserInputManager, so submit and back key clicks work the same as pressing the buttons. Show and
 * Hide drive the B_Show animator flag, and OnAnimationEnded deactivates the object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using GARNOVO;

public class UIMissionDescription : MonoBehaviour
{
    /// <summary>
    /// Hashed once and shared by all instances, so Show and Hide don't hash the parameter name on
    /// every call.
    /// </summary>
    public static int hashed_B_Show = Animator.StringToHash("B_Show");

    public TextMeshProUGUI nameLabel;
    public TextMeshProUGUI descriptionLabel;

    public Button acceptButton;
    public Button cancelButton;

	/// <summary>
	/// When false, rewards whose reason is PerfectScore get no icon in ShowRewards.
	/// </summary>
	[SerializeField]
	protected bool showExtraRewards;
	public GridLayoutGroup rewardsIconsGrid;
    public GameObject rewardUIPrefab;

    //variables
    protected Mission mMission;

    /// <summary>
    /// The setter compares references and only calls UpdateUI when a different mission is assigned,
    /// so assigning the same mission again does not refresh the UI.
    /// </summary>
    public Mission mission
    {
        get
        {
            return mMission;
        }
        set
        {
            if (mMission == value)
                return;

            mMission = value;

            UpdateUI();
        }
    }

    // animation parameters
	public Animator animator;

    // delegate
    [HideInInspector]
    public UIMissionDescriptionDelegate uiDelegate;

    /// <summary>
    /// Holds the icons made by the last ShowRewards call so the next call can destroy them before
    /// building new ones.
    /// </summary>
    protected List<GameObject> rewardsUIObjects = new List<GameObject>(0);

    // input
    protected UserInputManager inputManager;
    protected UserInput[] mInputs;
	/// <summary>
	/// The setter moves the OnKeyPressed subscription from the old array to the new one. Assigning
	/// the same array does nothing, null entries are skipped, and null removes every subscription.
	/// </summary>
	protected UserInput[] inputs
	{
		set 
        {
            // return if input manager is the same
            if (mInputs == value)
                return;

            // Unsubscribing before replacing the array keeps OnKeyPressed from staying attached to
            // inputs this panel no longer tracks.
            if (mInputs != null)
            {
                for (int i = 0; i < mInputs.Length; i++)
                {
                    UserInput userInput = mInputs[i];
                    if (userInput == null)
                        continue;

                    userInput.keyListeners -= OnKeyPressed;   
                }   
            }

            mInputs = value;

            if (mInputs != null)
            {
                for (int i = 0; i < mInputs.Length; i++)
                {
                    UserInput userInput = mInputs[i];
                    if (userInput == null)
                        continue;

                    userInput.keyListeners += OnKeyPressed;
                }
            }
        }

        get  
        {
            return mInputs;
        }
	}

    /// <summary>
    /// Subscribes only if a UserInputManager instance exists; otherwise the panel still works but
    /// ignores keys.
    /// </summary>
    private void OnEnable()
    {
        UserInputManager inputManager = UserInputManager.instance;
        if (inputManager == null)
        {
            return;
        }

        // add key listeners
        inputs = inputManager.inputsArray;
    }

    /// <summary>
    /// Clearing inputs detaches the listeners, so a disabled panel never reacts to submit or back.
    /// </summary>
    private void OnDisable()
    {
        inputs = null;
    }

    /// <summary>
    /// Only the Click state counts, so a held or released key triggers nothing; MenuSubmit behaves
    /// like the accept button and MenuBack like the cancel button.
    /// </summary>
    protected void OnKeyPressed(ActionKey actionKey, KeyState keyState)
	{    
		if (keyState != KeyState.Click)
			return;

		switch (actionKey)
        {
            case ActionKey.MenuSubmit: 
                AcceptMission();
                break;
            case ActionKey.MenuBack: 
                CancelMission();
                break;
        }
	}

    /// <summary>
    /// Does nothing for a null or Hidden mission, and states other than Locked, Failure, Success
    /// and Pending leave the UI untouched. Each label and button is optional and skipped when
    /// unassigned.
    /// </summary>
    public void UpdateUI()
    {
        if (mission == null)
            return;
        
        if (mission.state == Mission.State.Hidden)
            return;
		
		// mission needs to be unlocked
		if (mission.state == Mission.State.Locked)
		{
            // Locked: fixed "locked" text, accept hidden, cancel button left as it was, and the
            // rewards still listed so the player sees what unlocking offers.
            if (nameLabel != null)
            {
                nameLabel.text = Localization.Get(mission.missionNameKey, true);   
            }

            if (descriptionLabel != null)
            {
                descriptionLabel.text = Localization.Get("MISSION_DESC_LOCKED", true);
            }

			if (acceptButton != null)
				acceptButton.gameObject.SetActive(false);
			
			ShowRewards();
		}
		else
		if (mission.state == Mission.State.Failure)
		{
            // Failure: fixed "failed" text, only cancel is offered and the reward grid is hidden.
            if (nameLabel != null)
            {
                nameLabel.text = Localization.Get(mission.missionNameKey, true);   
            }

            if (descriptionLabel != null)
            {
                descriptionLabel.text = Localization.Get("MISSION_DESC_FAILED", true);
            }

			if (acceptButton != null)
				acceptButton.gameObject.SetActive(false);

			if (cancelButton != null)
				cancelButton.gameObject.SetActive(true);

            HideRewards();
		}
		else
        if (mission.state == Mission.State.Success)
        {
            // Success: fixed "success" text, only accept is offered and the rewards are shown.
            if (nameLabel != null)
            {
                nameLabel.text = Localization.Get(mission.missionNameKey, true);   
            }

            if (descriptionLabel != null)
            {
                descriptionLabel.text = Localization.Get("MISSION_DESC_SUCCESS", true);
            }

            if (acceptButton != null)
                acceptButton.gameObject.SetActive(true);

            if (cancelButton != null)
                cancelButton.gameObject.SetActive(false);

            ShowRewards();
        }
		else
        if (mission.state == Mission.State.Pending)
        {
            // Pending is the only state that shows the mission's own description key; both buttons
            // are available.
            if (nameLabel != null)
            {
                nameLabel.text = Localization.Get(mission.missionNameKey, true);   
            }

            if (descriptionLabel != null)
            {
                descriptionLabel.text = Localization.Get(mission.missionDescriptionKey, true);
            }

            if (acceptButton != null)
                acceptButton.gameObject.SetActive(true);

            if (cancelButton != null)
                cancelButton.gameObject.SetActive(true);

            ShowRewards();
        }
    }

    /// <summary>
    /// Rebuilds the icon list from scratch on each call, so calling it repeatedly does not pile up
    /// duplicate icons.
    /// </summary>
    public void ShowRewards()
    {
        if (rewardsIconsGrid == null || mission == null) 
            return;

        // DestroyImmediate removes the old icons at once, so they are gone from the grid before
        // the new ones are added below.
        for (int i = 0; i < rewardsUIObjects.Count; i++)
        {
            GameObject.DestroyImmediate(rewardsUIObjects[i]);
        }
        rewardsUIObjects.Clear();

        // Re-activates the grid in case HideRewards turned it off for a failed mission.
        rewardsIconsGrid.gameObject.SetActive(true);

        MissionReward[] rewards = mission.GetRewardsAvailable();

        // instantiate UI for each reward
        foreach(MissionReward reward in rewards)
        {
			if (reward == null)
				continue;

			// Null entries are skipped, Generic rewards never get an icon, and PerfectScore
			// rewards get one only with showExtraRewards set.
			if (reward.rewardReason == MissionReward.RewardReason.PerfectScore && !showExtraRewards)
				continue;

			if (reward.rewardReason == MissionReward.RewardReason.Generic)
				continue;
			
            GameObject newRewardUI = GameObjectUtils.Instantiate(rewardUIPrefab, true,
                                                                 rewardsIconsGrid.transform);
            // reset scale
            newRewardUI.transform.localScale = Vector3.one;

            UIMissionReward missionRewardUI = newRewardUI.GetComponent<UIMissionReward>();
            if (missionRewardUI != null)
            {
                missionRewardUI.reward = reward;
            }

            rewardsUIObjects.Add(newRewardUI);
        }
    }

    public void HideRewards()
    {
        if (rewardsIconsGrid != null)
            rewardsIconsGrid.gameObject.SetActive(false);
    }

    public void Show()
	{
        gameObject.SetActive(true);
		if (animator != null)
		{
			animator.SetBool(hashed_B_Show, true);
		}
    }

	/// <summary>
	/// With an animator, the panel stays active here and is deactivated only when OnAnimationEnded
	/// is called. Without one it is deactivated right away.
	/// </summary>
	public void Hide()
    {
		if (animator != null)
		{
			animator.SetBool(hashed_B_Show, false);
		}
		else
        {
            OnAnimationEnded();
        }
    }

	public void AcceptMission()
	{
		if (uiDelegate != null)
        {
            uiDelegate.OnMissionAccepted(this, mission);   
        }
	}

    public void CancelMission()
    {
        if (uiDelegate != null)
        {
            uiDelegate.OnMissionRejected(this);
        }
    }

    /// <summary>
    /// Public so the end of the hide animation can finish hiding the panel.
    /// </summary>
    public void OnAnimationEnded()
	{
        gameObject.SetActive(false);
	}
}

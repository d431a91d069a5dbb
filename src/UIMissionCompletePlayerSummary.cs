using UnityEngine;
using GARNOVO;

/// <summary>
/// Interface for an UI which allows rewarding with single or multplayer menus
/// </summary>
public class UIMissionCompletePlayerSummary : MonoBehaviour, MissionRewardSummaryInterface, NestedPrefabProxyInterface {
	/// <summary>
	/// The player whose reward is being shown
	/// </summary>
	protected PlayerActionManager mPlayer;
	/// <summary>
	/// The user input, which detects input from the player. It is not necessarily for the player himself,
	/// since this is multiplayer mode. However, we still need some way to detect key presses
	/// </summary>
	protected UserInput userInput;
    /// <summary>
    /// The parent container of this UI
    /// </summary>
    public UIMenuContainer container;
	/// <summary>
	/// The player's UI, showing their name, character type and type of robot
	/// </summary>
	public PlayerUI playerUI;
	/// <summary>
	/// The button glyph, to configure its player ID
	/// </summary>
	[Tooltip("The button glyph, to configure its player ID")]
	[SerializeField]
	protected InputGlyphUI continueGlyph;
	/// <summary>
	/// The reward currently being shown
	/// </summary>
	protected MissionReward currentReward;
	/// <summary>
	/// The current reward summary object
	/// </summary>
	protected UIMissionRewardSummary currentRewardSummary;
	/// <summary>
	/// The reward label which clarifies insructions to the player
	/// </summary>
	public UILabel rewardInstructionsLabel;
	/// <summary>
	/// The reward button, which is configured with extra information after a reward has ended,
	/// so the player knows the reward was granted and about buttons to navigate on the next reward, or exit
	/// </summary>
	public GameObject rewardInstructionsButton;
	/// <summary>
	/// The delegate for this summary
	/// </summary>
	[HideInInspector]
	public UIMissionCompletePlayerSummaryInterface missionCompleteDelegate;
	/// <summary>
	/// The animator which should make this UI get in screen
	/// </summary>
	[SerializeField]
	protected Animator animator;
	/// <summary>
	/// The prefab which shows when the rewarding has finished
	/// </summary>
	public GameObject endedUIPrefab;
	/// <summary>
	/// The menu controller that navigates the UI on this object
	/// </summary>
	protected UIControllerNavigable menuController;
	/// <summary>
	/// Have we explicitly ended the rewarding?
	/// </summary>
	protected bool endedRewarding;

	/// <summary>
	/// Gets or sets the player whose reward should be shown
	/// </summary>
	/// <value>The player.</value>
	public PlayerActionManager player {
		get {
			return mPlayer;
		}
		set {
			mPlayer = value;

			// Update player UI
			if (playerUI != null) {
				// Keeps the name and character display in step with the assigned player.
				playerUI.player = this.player;
			}

            // The glyph shows the button of this player's own input device.
            if (continueGlyph != null && mPlayer != null) {
                continueGlyph.SetPlayerID(this.player.playerID);
            }

			// Update player's input
			if (mPlayer != null) {
				// Input is bound when the player is set, so player must be set before Start to
				// register the key listener.
				UserInputManager userInputManager = UserInputManager.instance;
				if (userInputManager != null) {
					userInput = userInputManager.UserInputForID(player.playerID);
				}
			}
		}
	}

	/// <summary>
	/// Subscribes only when a player was set before Start; later, ConfirmReward and OnRewardEnded
	/// subscribe.
	/// </summary>
	private void Start () {
		menuController = GetComponent<UIControllerNavigable>();

		if (userInput != null) {
			userInput.keyListeners -= OnKeyPressed;
			userInput.keyListeners += OnKeyPressed;
		}
	}

	/// <summary>
	/// Unsubscribes so the input object keeps no reference to a destroyed summary.
	/// </summary>
	private void OnDestroy () {
		if (userInput != null) {
			userInput.keyListeners -= OnKeyPressed;
		}
	}

	/// <summary>
	/// Loads the reward to be shown on this summary. The reward UI should be created and shown on the container.
	/// This UI still holds a reference to the reward's UI.
	/// </summary>
	/// <param name="reward">The next reward.</param>
	public void LoadReward(MissionReward reward) {
		// Clear instructions label
		if (rewardInstructionsLabel != null) {
			// Clears the previous reward's instructions before the new one shows or fails to load.
			rewardInstructionsLabel.text = string.Empty;
		}
		if (rewardInstructionsButton != null) {
			rewardInstructionsButton.SetActive(false);
		}

		// Cache reward
		currentReward = reward;
		// A null reward leaves the pane cleared and nothing granted.
		if (currentReward == null)
			return;

		// Create current reward's UI - it will be put onto the container
		currentRewardSummary = currentReward.CreateRewardUIForPlayer(this.player, this);
		// A reward with no UI of its own is granted at once and gets no animation or container
		// load.
		if (currentRewardSummary == null) {
			// No reward summary UI, influence right away
			ConfirmReward();
			return;
		}
		
		if (player != null) {
			// Configure menu controller with player ID
			UIControllerNavigable controller = currentRewardSummary.GetComponent<UIControllerNavigable>();
			if (controller != null) {
				// The reward UI only responds to its own player's input.
				controller.playerId = player.playerID;
			}
		}

		if (animator != null) {
			// Tell animator whether we should animate a perfect UI
			animator.SetBool(HashedParameters.B_PERFECT, currentReward != null && currentReward.rewardReason == MissionReward.RewardReason.PerfectScore);
		}

		// Configure instructions with reward's info, if any
		if (rewardInstructionsLabel != null && currentReward != null) {
			// The reward's info is a localization key.
			rewardInstructionsLabel.text = Localization.Get(currentReward.info);
		}

		// Add the reward on the container to be shown
		if (container != null) {
			// Swap the previous reward's UI for this one inside the player's pane.
			container.CloseCurrentMenu();
            container.LoadMenu(currentRewardSummary.gameObject, menuController);
		}
	}

	/// <summary>
	/// Closes the current reward's UI on the container and loads the ended UI in its place
	/// </summary>
	public void CloseReward() {
		// With no container nothing is closed or shown.
		if (container != null) {
			container.CloseCurrentMenu();
			container.LoadMenuFromPrefab(endedUIPrefab, menuController);
		}
	}

	/// <summary>
	/// Tell the current reward to grant its reward to the player
	/// </summary>
	public void ConfirmReward() {
		// Grant reward
		if (currentReward != null) {
			// Clearing the reward after granting makes a second confirm grant nothing, and lets
			// the next submit skip the loading check in OnKeyPressed.
			currentReward.GrantReward(player);

			// No need for this anymore
			currentReward = null;
		}

		// Help player navigate to the next screen
		if (rewardInstructionsButton != null) {
			rewardInstructionsButton.SetActive(true);
		}

		// Tell them they got their reward
		if (rewardInstructionsLabel != null) {
			
			// The label says finish on the last reward and continue while more remain. Without a
			// delegate it always says continue.
			if (missionCompleteDelegate != null && missionCompleteDelegate.RewardsLeftToBeAssigned(player) == 0) {
				rewardInstructionsLabel.text = Localization.Get("FINISH_REWARDS");
			} else {
				rewardInstructionsLabel.text = Localization.Get("CONTINUE_REWARDS");
			}
		}

		// Remove before adding so the handler is registered exactly once, even if already
		// subscribed.
		if (userInput != null) {
			userInput.keyListeners -= OnKeyPressed;
			userInput.keyListeners += OnKeyPressed;
		}
	}

	/// <summary>
	/// Delegate called when a reward has ended
	/// </summary>
	public void OnRewardEnded() {
		// Without a delegate, nothing advances and the player can't finish.
		if (missionCompleteDelegate != null) {
			if (missionCompleteDelegate.RewardsLeftToBeAssigned(player) == 0) {
				// That was the last reward
				if (rewardInstructionsButton != null) {
					rewardInstructionsButton.SetActive(false);
				}

				// Tell the screen first so it can check whether everyone is done before the ended
				// UI loads.
				missionCompleteDelegate.OnRewardingEnded(this);

				// Unlike CloseReward, this loads the ended UI without closing the current menu,
				// and needs container to be set.
				container.LoadMenuFromPrefab(endedUIPrefab, menuController);
                
				// Assign input listener to press key to exit
				if (userInput != null) {
					// Remove before adding so the handler is registered exactly once.
					userInput.keyListeners -= OnKeyPressed;
					userInput.keyListeners += OnKeyPressed;
				}
			} else {
				// Assign next reward
				missionCompleteDelegate.OnRewardAssignedToPlayerSummary(this);
			}
		}
	}

	protected void OnKeyPressed(ActionKey actionKey, KeyState keyState) {
		// Only a completed click of submit advances; holds and other keys are ignored, and so is a
		// press while a screen pushed over this one (a level up's cards) has it hidden.
		if (actionKey != ActionKey.MenuSubmit || !isActiveAndEnabled)
			return;

		if (keyState == KeyState.Click) {
			// Consume input somewhere else
			if (currentReward != null) {
				// While a reward is still loading, the first submit only skips the loading; a
				// later submit moves on.
				if (!currentReward.SkipRewardLoading(player)) {
					// Not skipping loading, banner is still being shown and it is not ended
					return;
				}
			}

			// Unsubscribe before advancing so one press can't advance twice; the next step
			// subscribes again.
			if (userInput != null) {
				userInput.keyListeners -= OnKeyPressed; 
			}

			// If we still have rewards left, we could advance
			OnRewardEnded();
		}
	}

	// NestedPrefabProxyInterface

	public void OnPrefabInstantiated (GameObject proxyObject, GameObject gameObject) {
		// Take over the player UI made from the nested prefab, so later player assignments update
		// it.
		PlayerUI playerUI = gameObject.GetComponent<PlayerUI>();
		if (playerUI != null) {
			this.playerUI = playerUI;
		}
	}
}

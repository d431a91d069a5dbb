/*
 * Shows a perk choice panel for each player and waits until each pending player has picked one,
 * then finishes with a delay. ShowPerksForPlayers makes one PerkSelectionUI per player, either
 * with random perks from PerksManager or with lists given by the caller. Each panel reports back
 * through OnSelectionDone, which either forwards the choice to selectionDelegate or applies it
 * through PerksManager. Update blocks input for a short time after panels appear and runs an
 * optional selection timer that forces the current choices when it expires. Once no player is
 * pending, Dismiss waits timeToWaitAfter seconds and optionally for OnUIShown, then unlocks the
 * menu and fires endEvents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using GARNOVO;

public class UIPerkGrantedSelectionSummary : MonoBehaviour, PerkSelectionUIInterface 
{
    /// <summary>
    /// When unset, OnSelectionDone applies the chosen perk itself through PerksManager.
    /// </summary>
    public UIPerkGrantedSelectionSummaryDelegate selectionDelegate { get; set; }

	[SerializeField]
	protected GameObject skillSelectionPrefab;

	protected bool perkSelected;

    protected static readonly int hashed_B_TimeLow = Animator.StringToHash("B_TimeLow");

    // variables
	[HideInInspector]
	public int perksToShow = 3;

    /// <summary>
    /// Players still waiting to choose. Being a set, a player listed twice counts once, and players
    /// whose panel has no perks are taken out so they are never waited on.
    /// </summary>
    protected HashSet<PlayerActionManager> playersPending = new HashSet<PlayerActionManager>();
    /// <summary>
    /// Holds the panel at each player's index, filled by ShowPerksForPlayers and used when the
    /// timer forces selections.
    /// </summary>
    protected PerkSelectionUI[] perkSelectionUIs = new PerkSelectionUI[0];

	[Tooltip("Grid where the rewards are shown")]
	[SerializeField]
	protected UIGrid grid;

    [Tooltip("After perks are selected, time to wait before proceeding")]
    [SerializeField]
    protected float timeToWaitAfter = 1f;
    /// <summary>
    /// Elapsed time of the selection timer, reset to 0 each time a panel is created.
    /// </summary>
    protected float currentTime;

    // timer for selection;
    public float secondsToSelect = -1f;
    public Animator timeAnimator;
    public float timeLowThreshold = 5f;

    // time before they can actually be interacted with, this is necessary to not skip the
    // UI because of the menu pause input
    [Tooltip("Seconds before the player can interact, to avoid skipping them")]
    [SerializeField]
    protected float timeBeforeInteraction = 1f;

    public UILabel timeLabel;

    /// <summary>
    /// Each panel's navigable controller by player index, kept in step with menuController's
    /// interaction lock.
    /// </summary>
    protected UIControllerNavigable[] perkMenuControllers = new UIControllerNavigable[0];
    [SerializeField]
    protected UIControllerNavigable menuController;

	[SerializeField]
	protected UnityEvent startEvents;
	[SerializeField]
	protected UnityEvent endEvents;

    [Tooltip("Should it wait for OnUIShown to be called? (From animation)")]
    [SerializeField]
    protected bool waitForUIToShow = true;
    /// <summary>
    /// Set by OnUIShown and cleared by ShowPerksForPlayers; WaitAndCall waits on it when
    /// waitForUIToShow is true.
    /// </summary>
    protected bool uiShown;

    private void Start()
    {
        // Falls back to a controller on the same object when none is assigned.
        if (menuController == null)
        {
            menuController = GetComponent<UIControllerNavigable>();
        }

        // prevent any interaction until the timer runs out
        if (timeBeforeInteraction > 0f)
        {
            if (menuController != null)
            {
                menuController.stopInteraction = true;
            }

            for (int i = 0; i < perkMenuControllers.Length; i++)
            {
                UIControllerNavigable controllerNavigable = perkMenuControllers[i];
                if (controllerNavigable != null)
                {
                    controllerNavigable.stopInteraction = true;
                }
            }
        }
    }

    private void Update()
    {
        if (timeBeforeInteraction > 0f)
        {
            // Counts down in unscaled time. The frame it reaches zero unlocks all controllers
            // once; after that this block is skipped until OnPerksShown sets it again.
            timeBeforeInteraction -= Time.unscaledDeltaTime;
            if (timeBeforeInteraction <= 0f)
            {
                if (menuController != null)
                {
                    menuController.stopInteraction = false;
                }

                for (int i = 0; i < perkMenuControllers.Length; i++)
                {
                    UIControllerNavigable controllerNavigable = perkMenuControllers[i];
                    if (controllerNavigable != null)
                    {
                        controllerNavigable.stopInteraction = false;
                    }
                }
            }
        }

        // The selection timer only runs while currentTime is non-negative and secondsToSelect is
        // positive.
        if (currentTime < 0f || secondsToSelect <= 0f)
            return;

        currentTime += Time.unscaledDeltaTime;

    	// On expiry, every panel takes its current choice, and disabling the component stops
    	// Update, so this happens once.
    	if (currentTime > secondsToSelect)
		{
			// label as zero
			if (timeLabel != null)
			{
				timeLabel.text = string.Format("{0:0.0}", 0f); 
			}

			ForceCurrentSelection();
			enabled = false;
		}
		else
		{
            // With secondsToSelect 10 and currentTime 6.04, 3.96 s are left: the label shows
            // "4.0", and with timeLowThreshold 5 the low-time flag is set.
            float currentTimeLeft = secondsToSelect - currentTime;

            if (timeLabel != null)
            {
                timeLabel.text = string.Format("{0:0.0}", currentTimeLeft);
            }

            if (timeAnimator != null)
            {
                timeAnimator.SetBool(hashed_B_TimeLow, currentTimeLeft < timeLowThreshold);
            }
		}
    }

    /// <summary>
    /// Asks each panel to take its highlighted perk, so the choices come back through
    /// OnSelectionDone as normal picks do.
    /// </summary>
    protected void ForceCurrentSelection()
    {
        // force the selection on every perk UI
        for (int i = 0; i < perkSelectionUIs.Length; i++)
        {
            PerkSelectionUI perkSelectionUI = perkSelectionUIs[i];
            if (perkSelectionUI != null)
            {
                perkSelectionUI.ForceCurrentSelection();  
            }
        }
    }

    /// <summary>
    /// Every player gets perksToShow_ random perks of the given category. If no player is pending
    /// afterwards, for example because no perks were available, Dismiss is called at once.
    /// </summary>
    public void ShowPerksForPlayers(int perksToShow_, PlayerActionManager[] players, 
                                    GenericPerk.PerkCategory perkCategory)
    {
        uiShown = false;
        perksToShow = perksToShow_;

        // Both arrays are sized to the player count so ShowRewardAssigmentUI can write at each
        // player's index.
        perkSelectionUIs = new PerkSelectionUI[players.Length];
        perkMenuControllers = new UIControllerNavigable[players.Length];

		startEvents.Invoke();
		
        for (int i = 0; i < players.Length; i++)
        {
            PlayerActionManager player = players[i];
            playersPending.Add(player);

            PerkSelectionUI performUI = ShowRewardAssigmentUI(player, i, perkCategory);
            perkSelectionUIs[i] = performUI;

            PlayerUI localPlayerUI = perkSelectionUIs[i].GetComponentInChildren<PlayerUI>();
            if (localPlayerUI != null)
            {
                localPlayerUI.player = player;
            }

            // match the interaction state of this menu
            if (menuController != null)
            {
                UIControllerNavigable perkMenuController = perkMenuControllers[i];
                perkMenuController = performUI.GetComponent<UIControllerNavigable>();
                if (perkMenuController != null)
                {
                    perkMenuController.stopInteraction = menuController.stopInteraction;
                }
            }
        }

        // Covers an empty player array and the case where each panel had no perks.
        if (playersPending.Count == 0)
        {
            // nothing to do here
            Dismiss();
        }

		// Asks the grid to lay out the new panels.
		if (grid != null)
		{
			grid.repositionNow = true;
		}
    }

    /// <summary>
    /// Same flow as the other overload, but player i gets the list at perksToShow_[i], so that
    /// array needs an entry for each player.
    /// </summary>
    public void ShowPerksForPlayers(List<Pair<GenericPerk, int>>[] perksToShow_, PlayerActionManager[] players)                                  
    {
        uiShown = false;

        perkSelectionUIs = new PerkSelectionUI[players.Length];
        perkMenuControllers = new UIControllerNavigable[players.Length];

        startEvents.Invoke();
		
        for (int i = 0; i < players.Length; i++)
        {
            PlayerActionManager player = players[i];
            playersPending.Add(player);

            PerkSelectionUI performUI = ShowRewardAssigmentUI(player, i, perksToShow_[i]);
            perkSelectionUIs[i] = performUI;

            PlayerUI localPlayerUI = perkSelectionUIs[i].GetComponentInChildren<PlayerUI>();
            if (localPlayerUI != null)
            {
                localPlayerUI.player = player;
            }

            // match the interaction state of this menu
            if (menuController != null)
            {
                UIControllerNavigable perkMenuController = perkMenuControllers[i];
                perkMenuController = performUI.GetComponent<UIControllerNavigable>();
                if (perkMenuController != null)
                {
                    perkMenuController.stopInteraction = menuController.stopInteraction;
                }
            }
        }

        if (playersPending.Count == 0)
        {
            // nothing to do here
            Dismiss();
        }

		if (grid != null)
		{
			grid.repositionNow = true;
		}
    }

    /// <summary>
    /// Creates the panel for one player under the grid, or under this object if there is no grid,
    /// and resets its scale and position. It then fills the panel with random perks or, if none are
    /// available, takes the player off the pending set.
    /// </summary>
    protected PerkSelectionUI ShowRewardAssigmentUI(PlayerActionManager player, int index, 
                                                    GenericPerk.PerkCategory perkCategory)
	{
        Transform parent = transform;
        if (grid != null)
            parent = grid.transform;

		GameObject newSkillSelectionPrefabUI = GameObjectUtils.Instantiate(skillSelectionPrefab, true,
                                                                           parent);
        
		// reset scale and position
		newSkillSelectionPrefabUI.transform.localScale = Vector3.one;
		newSkillSelectionPrefabUI.transform.localPosition = Vector3.zero;

		PerkSelectionUI performUI = newSkillSelectionPrefabUI.GetComponent<PerkSelectionUI>();
        if (menuController != null)
        {
            // Saves the panel's controller at the player's index so the unlock in Update and
            // Dismiss reach it.
            perkMenuControllers[index] = newSkillSelectionPrefabUI.GetComponent<UIControllerNavigable>();
            if (perkMenuControllers[index] != null)
            {
                perkMenuControllers[index].stopInteraction = menuController.stopInteraction;
            }
        }

		if (performUI != null)
		{
			// Makes this summary receive the panel's OnSelectionDone calls.
			performUI.selectionDelegate = this;

            // set perks to show
            List<Pair<GenericPerk, int>> perks = PerksManager.instance.SelectRandomPerksForPlayer(
                player, perksToShow, perkCategory,
                PlayerActionManager.PlayerScope.Character | PlayerActionManager.PlayerScope.Tank | PlayerActionManager.PlayerScope.Vehicle);

            // A player with no perks has nothing to choose, so removing them keeps Dismiss from
            // waiting on them.
            if (perks.Count == 0)
            {
                if (playersPending.Contains(player))
                    playersPending.Remove(player);
            }
            else
            {
                // show perks
                performUI.ShowPerksForPlayer(player, 
                                             perks,
                                             OnPerksShown);
            }

            // disable menu controller for this menu
            UIControllerNavigable uiController = GetComponent<UIControllerNavigable>();
            if (uiController != null)
            {
                // Locks this object's own controller while panels are up. Update unlocks it again
                // once the delay started by OnPerksShown runs out.
                uiController.stopInteraction = true;
            }
		}

        // Restarts the selection timer each time a panel is created, so the countdown begins from
        // the last one.
        currentTime = 0f;
        return performUI;
	}

    /// <summary>
    /// Same as the other overload, except the perks come from the caller instead of PerksManager.
    /// </summary>
    protected PerkSelectionUI ShowRewardAssigmentUI(PlayerActionManager player, int index, 
                                                    List<Pair<GenericPerk, int>> perks)
    {
        Transform parent = transform;
        if (grid != null)
            parent = grid.transform;

        GameObject newSkillSelectionPrefabUI = GameObjectUtils.Instantiate(skillSelectionPrefab, true,
                                                                           parent);

        // reset scale and position
        newSkillSelectionPrefabUI.transform.localScale = Vector3.one;
        newSkillSelectionPrefabUI.transform.localPosition = Vector3.zero;

        PerkSelectionUI performUI = newSkillSelectionPrefabUI.GetComponent<PerkSelectionUI>();
        if (menuController != null)
        {
            perkMenuControllers[index] = newSkillSelectionPrefabUI.GetComponent<UIControllerNavigable>();
            if (perkMenuControllers[index] != null)
            {
                perkMenuControllers[index].stopInteraction = menuController.stopInteraction;
            }
        }

        if (performUI != null)
        {
            performUI.selectionDelegate = this;

            if (perks.Count == 0)
            {
                if (playersPending.Contains(player))
                    playersPending.Remove(player);
            }
            else
            {
                // show perks
                performUI.ShowPerksForPlayer(player, 
                                             perks,
                                             OnPerksShown);
            }

            // disable menu controller for this menu
            UIControllerNavigable uiController = GetComponent<UIControllerNavigable>();
            if (uiController != null)
            {
                uiController.stopInteraction = true;
            }
        }

        currentTime = 0f;
        return performUI;
    }

    /// <summary>
    /// Arms the input delay again, so controllers unlock half a second after a panel has shown its
    /// perks.
    /// </summary>
    protected void OnPerksShown()
    {
        timeBeforeInteraction = 0.5f;
    }

    /// <summary>
    /// Ignores null arguments, a panel without a player and a player who is no longer pending, so
    /// each player's first valid choice is the only one taken.
    /// </summary>
    public void OnSelectionDone(PerkSelectionUI ui, GenericPerk perk)
	{
        if (ui == null || perk == null)
            return;

        PlayerActionManager player = ui.player;
        if (player == null)
            return;

        if (!playersPending.Contains(player))
            return;
        
        playersPending.Remove(player);

        if (selectionDelegate != null)
        {
            selectionDelegate.OnSelectionDone(player, perk);
        }
        else
        {
            PerksManager perksManager = PerksManager.instance;
            perksManager.SelectPerkForPlayer(player, perk);   
        }

        // The last pending choice triggers the dismissal.
        if (playersPending.Count == 0)
        {
            // hide UI and process change
            Dismiss();
        }
	}

	/// <summary>
	/// Runs after timeToWaitAfter seconds (and after OnUIShown if that is required): it unlocks the
	/// main controller, disables each panel's controller component and invokes endEvents.
	/// </summary>
	protected void Dismiss()
	{
        StartCoroutine(WaitAndCall(timeToWaitAfter, () => 
                                  { 
                                      // re-enable interaction for menus
                                      if (menuController != null)
                                      {
                                          menuController.stopInteraction = false;
                                      }
        
                                      for (int i = 0; i < perkMenuControllers.Length; i++)
                                      {
                                          if (perkMenuControllers[i] != null)
                                              perkMenuControllers[i].enabled = false;
                                      }

                                      endEvents.Invoke();
                                  }));
	}

    /// <summary>
    /// Waits the given seconds through Yielders.WaitForRealTime, then, if waitForUIToShow is set,
    /// checks uiShown once per frame until OnUIShown sets it.
    /// </summary>
    protected IEnumerator WaitAndCall(float seconds, System.Action callOnEnd_)
    {
		yield return StartCoroutine(Yielders.WaitForRealTime(seconds));

        if (waitForUIToShow)
        {
            //wait for ui to show up
            while (!uiShown)
                yield return null;   
        }

		if (callOnEnd_ != null)
		{
			callOnEnd_();
		}
	}

    /// <summary>
    /// Meant to be called when the show animation finishes. Because ShowPerksForPlayers clears the
    /// flag, a call made before ShowPerksForPlayers is lost.
    /// </summary>
    public void OnUIShown()
    {
        uiShown = true;
    }
}

/*
 * Builds a grid of PerkUI entries, one prefab instance per perk, and reports the chosen perk to
 * selectionDelegate. ShowPerksForPlayer takes perks with precomputed levels and ShowPerks looks
 * levels up per entry; both first destroy the previous entries and rebuild perkUIs. Each entry's
 * click is routed to OnPerkUISelected, which hides the other entries, locks every entry and
 * forwards the perk. ForceCurrentSelection lets timed callers submit the focused entry or the
 * first one. OnDestroy detaches the click handlers.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using GARNOVO;



public class PerkSelectionUI : MonoBehaviour
{
    public UIGrid grid;

    public GameObject perkUIPrefab;

    /// <summary>
    /// Starts empty so the destroy loops and OnDestroy can run before anything is shown. Indexes
    /// match the perk list passed in, and a slot stays null when the prefab has no PerkUI.
    /// </summary>
    protected PerkUI[] perkUIs = new PerkUI[0];

	[HideInInspector]
    public PlayerActionManager player;

    /// <summary>
    /// Per-perk wait before callOnEnd_ runs; three perks at 0.5 give 1.5 seconds of real time.
    /// </summary>
    public float waitTimePerPerk = 0.5f;

    public UILabel noPerksLabel;
	public PerkSelectionUIInterface selectionDelegate;

	void OnDestroy()
	{
		for (int i = 0; i < perkUIs.Length; i++)
		{
			PerkUI perk = perkUIs[i];
			if (perk != null)
			{
				perk.clickListeners -= OnPerkUISelected;
			}
		}
	}

    public void ShowPerksForPlayer(PlayerActionManager player_, List<Pair<GenericPerk, int>> perks_, Action callOnEnd_)
	{
        if (player_ == null)
        {
            return;
        }
		// The old entries are destroyed before perkUIs is replaced, so repeated calls do not stack
		// entries in the grid.
		for (int i = 0; i < perkUIs.Length; i++)
		{
			PerkUI perk = perkUIs[i];
			if (perk != null)
			{
				GameObject.Destroy(perk.gameObject);
			}
		}

        this.player = player_;

        int numberOfPerks = perks_.Count;
        if (noPerksLabel != null)
        {
            // The label is visible only for an empty perk list.
            noPerksLabel.gameObject.SetActive(numberOfPerks == 0);
            if (numberOfPerks == 0)
            {
                noPerksLabel.text = Localization.Get("NO_PERKS_AVAILABLE", true);
            }
        }

		perkUIs = new PerkUI[numberOfPerks];
        for (int i = 0; i < numberOfPerks; i++)
		{
			GameObject instance = GameObjectUtils.Instantiate(perkUIPrefab, true, grid.transform);
			instance.transform.localScale = Vector3.one;
			instance.SetActive(true);
			PerkUI perkUI = instance.GetComponent<PerkUI>();
			if (perkUI != null)
			{
                perkUIs[i] = perkUI;
                perkUI.clickListeners += OnPerkUISelected;
                // The level is assigned before the perk because the perk setter calls UpdateUI,
                // which reads perkLevel for the description and level label.
                perkUI.perkLevel = perks_[i].Second;
                perkUI.perk = perks_[i].First;
                // Staggers the reveal animation: entry i triggers 0.3*(i+2) seconds after its
                // Start, so three perks appear at 0.6, 0.9 and 1.2 seconds.
                perkUI.delay = 0.3f * (i+2);
			}
        }

        grid.repositionNow = true;

        UIMenuController menuController = GetComponent<UIMenuController>();
        if (menuController != null)
        {
            // Refetches components so the new entries become navigable, then selects the first
            // entry and binds the menu to this player's ID.
            menuController.FetchComponents();
            menuController.SelectNext(Vector3.zero);
            menuController.parentControllerNavigable = null;
            menuController.SetPlayerID(player.playerID);
        }
        if (callOnEnd_ != null)
        {
            StartCoroutine(WaitAndCall(perks_.Count * waitTimePerPerk, callOnEnd_));
        }
    }
    protected IEnumerator WaitAndCall(float seconds, Action callOnEnd_)
    {
        yield return StartCoroutine(Yielders.WaitForRealTime(seconds));
        if (callOnEnd_ != null)
        {
            callOnEnd_();
        }
    }

    public void ShowPerks(GenericPerk[] perks_)
    {
        for (int i = 0; i < perkUIs.Length; i++)
        {
            PerkUI perk = perkUIs[i];
            if (perk != null)
            {
                GameObject.Destroy(perk.gameObject);
            }
        }

        perkUIs = new PerkUI[perks_.Length];

        for (int i = 0; i < perks_.Length; i++)
        {
            GameObject instance = GameObjectUtils.Instantiate(perkUIPrefab, true, grid.transform);
            instance.transform.localScale = Vector3.one;
            instance.SetActive(true);
            PerkUI perkUI = instance.GetComponent<PerkUI>();
            if (perkUI != null)
            {
                perkUIs[i] = perkUI;
                perkUI.clickListeners += OnPerkUISelected;
                // Levels come from PerksManager for the current player field. If no player was set
                // by an earlier ShowPerksForPlayer, ShowPerkForPlayer returns early and the entry
                // stays blank.
                perkUI.ShowPerkForPlayer(perks_[i], player);
                perkUI.delay = 0.3f * (i + 2);
            }
        }

        grid.repositionNow = true;
        grid.Reposition();
    }
    /// <summary>
    /// Requests a grid reposition every frame, so entries added or animated later are laid out
    /// again.
    /// </summary>
    void Update()
    {
        if (grid != null)
        {
            grid.repositionNow = true;
        }
    }
    public void OnPerkUISelected(UIInteractableButton perkButton)
    {
        PerkUI selectedPerk = perkButton as PerkUI;

        if (selectedPerk == null || selectedPerk.perk == null)
        {
            return;
        }

        // Hide is called before locked is set because PerkUI.Hide does nothing once an entry is
        // locked. Locking every entry, the chosen one included, makes later Submit and SetSelected
        // calls no-ops.
        for (int i = 0; i < perkUIs.Length; i++)
        {
            PerkUI perk = perkUIs[i];
            if (perk != selectedPerk)
            {
                perk.Hide();
            }
            perk.locked = true;
        }

		if (selectionDelegate != null)
		{
			selectionDelegate.OnSelectionDone(this, selectedPerk.perk);	
		}

    }
	/// <summary>
	/// Used on timeout: it submits the focused entry, otherwise the first entry. Only when no
	/// entries exist does it report a null perk directly to the delegate.
	/// </summary>
	public void ForceCurrentSelection()
	{
		for (int i = 0; i < perkUIs.Length; i++)
        {
			PerkUI perkUI = perkUIs[i];
			if (perkUI.isSelected){
				perkUI.Submit();
				return;
			}
        }
		if (perkUIs.Length > 0)
		{
			perkUIs[0].Submit();
		}
		else if (selectionDelegate != null)
		{
			selectionDelegate.OnSelectionDone(this, null);	
		}
	}
}

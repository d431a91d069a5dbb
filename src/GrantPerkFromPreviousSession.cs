/*
 * On Start, shows each player the perks picked for them in a previous session and saves the one
 * each player chooses. Perk IDs come from GameSessionManager and are turned into perks by
 * PerksManager at level 1. They go with the player array to the summary UI, which calls
 * OnSelectionDone back through its delegate. When there is no UI, no player or no player with
 * pending perks, closeEvent fires at once.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using GARNOVO;

public class GrantPerkFromPreviousSession : MonoBehaviour, UIPerkGrantedSelectionSummaryDelegate
{
    #region Variables
    [Tooltip("UI to show the info about the item picked")]
    [SerializeField]
    protected UIPerkGrantedSelectionSummary perkSummaryUI;

    [SerializeField]
    protected UnityEvent closeEvent;
    #endregion

    #region Monobehaviour
    protected void Start()
    {
        ShowPerksToSelectForPlayers();
    }
    #endregion

    #region Public
    public void ShowPerksToSelectForPlayers()
    {
        if (perkSummaryUI == null)
        {
            closeEvent.Invoke();
            return;
        }

        GameSessionManager gameSessionManager = GameSessionManager.instance;
        PlayerActionManager[] players = PlayerActionManager.GetPlayers();
        if (players.Length == 0 || gameSessionManager.PlayersWithPerksPending() == 0)
        {
            closeEvent.Invoke();
            return;
        }
        perkSummaryUI.selectionDelegate = this;

        // Without a PerksManager it returns after setting the delegate, and closeEvent is not
        // fired.
        if (!PerksManager.instanceAvailable)
        {
            return;
        }
        PerksManager perksManager = PerksManager.instance;

        // Indexed like players, so perks[i] belongs to players[i].
        List<Pair<GenericPerk, int>>[] perks = new List<Pair<GenericPerk, int>>[players.Length];
        for (int i = 0; i < players.Length; i++)
        {
            PlayerActionManager player = players[i];
            List<Pair<GenericPerk, int>> perkL = new List<Pair<GenericPerk, int>>();

            List<int> perkIDs = gameSessionManager.PerkIDsSelectedForPlayer(player.playerID);
            for (int j = 0; j < perkIDs.Count; j++)
            {
                GenericPerk perk = perksManager.GetPerkFromID(perkIDs[j]);
                perkL.Add(new Pair<GenericPerk, int>(perk, 1));
            }

            perks[i] = perkL;
        }
        perkSummaryUI.ShowPerksForPlayers(perks, players);
    }
    #endregion

    #region UIPerkGrantedSelectionSummaryDelegate
    public void OnSelectionDone(PlayerActionManager player, GenericPerk perk)
    {
        GameSessionManager gameSessionManager = GameSessionManager.instance;
        // The chosen perk is saved as a one-item ID list for that player.
        gameSessionManager.AssignPerkIDsToSave(player.playerID, new List<int>(1){perk.ID});
    }
    #endregion
}

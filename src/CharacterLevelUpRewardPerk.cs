/*
 * Grants a level-up reward by pushing a perk-selection screen onto the UI stack. The screen offers
 * perksToShow perks of perkCategory, either to the player being rewarded or, with applyToAll, to
 * every player that PlayerActionManager.GetPlayers returns.
 */
using UnityEngine;


public class CharacterLevelUpRewardPerk : CharacterLevelUpReward
{
    [SerializeField]
    protected UIPerkGrantedSelectionSummary perkSelectionUIPrefab;

    [SerializeField]
    protected GenericPerk.PerkCategory perkCategory;

    [SerializeField]
    protected bool applyToAll;
    
    [SerializeField]
    protected int perksToShow = 3;

    #region Reward management

    /// <summary>
    /// Perks need no per-level data.
    /// </summary>
    protected override void InternalLoadRewardForLevel(int level)
    {
    }

    public override void GrantReward(PlayerActionManager player)
    {
        // Without a prefab, granting shows nothing, but OnPlayerConfirms still confirms the level
        // after this returns.
        if(perkSelectionUIPrefab == null) return;

        // The component is looked up on the object that PushUI returns, and the perks are shown
        // only if that object has one.
        var calledUI = UIStack.instance.PushUI(perkSelectionUIPrefab.gameObject);
        UIPerkGrantedSelectionSummary selectionUI = calledUI.GetComponent<UIPerkGrantedSelectionSummary>();

        if(selectionUI != null)
        {
            if(applyToAll)
            {
                selectionUI.ShowPerksForPlayers(perksToShow, PlayerActionManager.GetPlayers(), perkCategory);
            }
            else
            {
                selectionUI.ShowPerksForPlayers(perksToShow, new PlayerActionManager[] { player }, perkCategory);
            }
        }
    }

    #endregion
}

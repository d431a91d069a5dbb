using UnityEngine;

/// <summary>
/// Increase life perk. Adds lives to the character.
/// </summary>
public class IncreaseLifePerk : GenericPerk
{
    [SerializeField]
    protected int amount = 1;

    /// <summary>
    /// The life is given once: a character restored at a level it was already given (kept in the character data manager for the session)
    /// gets nothing again.
    /// </summary>
    protected override void RestoreForPlayer(PlayerActionManager player, int level)
    {
        if (BasePlayerPrefs<SessionPlayerPrefs>.GetInt(string.Format("{0}_{1}", ID, player.playerID), 0) < level)
        {
            base.RestoreForPlayer(player, level);
        }
    }

    protected override void InternalApplyToPlayer(PlayerActionManager player, int level)
    {
        BasePlayerPrefs<SessionPlayerPrefs>.SetInt(string.Format("{0}_{1}", ID, player.playerID), level);
        // Lives go into the global character data, not into the player passed in, so the change is
        // the same whichever character applies it.
        CharacterDataManager.instance.ModifyLives(amount * (level - currentLevel));
    }
}

using UnityEngine;

/// <summary>
/// Modify money perk. Changes the money the character owns by an amount or a factor.
/// </summary>
public class ModifyMoneyPerk : GenericPerk
{
    [SerializeField]
    protected int amount = 0;
    /// <summary>
	/// If amount == 0, the factor is used. Specifies the percentage of the money to add.
    /// </summary>
	[Tooltip("If amount == 0, the factor is used")]
    [SerializeField]
    protected float factor = 0.0f;


    /// <summary>
    /// The money is given once: a character restored at a level it was already given (kept in the character data)
    /// gets nothing again.
    /// </summary>
    protected override void RestoreForPlayer(PlayerActionManager player, int level)
    {
        if (BasePlayerPrefs<SessionPlayerPrefs>.GetInt(string.Format("{0}_{1}", ID, player.playerID), 0) < level)
        {
            base.RestoreForPlayer(player, level);
        }
    }

    /// <summary>
    /// When acquired, the money is added depending on the acquisition level.
    /// </summary>
    /// <param name="player"></param>
    /// <param name="level"></param>
    protected override void InternalApplyToPlayer(PlayerActionManager player, int level)
    {
        BasePlayerPrefs<SessionPlayerPrefs>.SetInt(string.Format("{0}_{1}", ID, player.playerID), level);
        if (amount != 0)
        {
            // Adds only the level change; dropping levels removes money.
            player.money += amount * (level - currentLevel);
        }
        else
        {
            // Factor is a fraction of the current money; with 100 money, factor 0.1 and one level
            // gained, 10 is added.
            player.money += Mathf.RoundToInt(player.money * factor * (level - currentLevel));
        }
    }
}

/*
 * Changes the player's killing-spree settings by a per-level amount. Applying finds the spree
 * component under the player and adds each increment multiplied by the difference between the new
 * level and currentLevel. The description shows the three totals for the given level.
 */
using UnityEngine;

public class SpreeModifierPerk : GenericPerk
{
    [SerializeField]
    protected float durationIncrement;
    [SerializeField]
    protected float secondBetweenEnemiesIncrement;
    [SerializeField]
    protected int enemiesNeededIncrement;

    public override string GetFormattedDescription(int level)
    {
        // Totals count from level 0, so a duration increment of 2 at level 3 shows 6.
        float formattedDurationIncrement = durationIncrement * level;
        int formattedEnemiesNeeded = enemiesNeededIncrement * level; //Can be negative
        float formattedSecondsBetweenEnemies = secondBetweenEnemiesIncrement * level;

        // The enemies count is flagged when negative, unlike the other two values, which are
        // flagged when positive.
        string formattedDescription = string.Format(localizedDescription, FormatStringForUI(formattedDurationIncrement.ToString(), formattedDurationIncrement > 0f),
            FormatStringForUI(formattedSecondsBetweenEnemies.ToString(), formattedSecondsBetweenEnemies > 0f),
            FormatStringForUI(StringUtils.IntToString(formattedEnemiesNeeded), formattedEnemiesNeeded < 0));

        return formattedDescription;
    }

    protected override void CopyFrom(GenericPerk perk)
    {
        base.CopyFrom(perk);
        SpreeModifierPerk spreeModifierPerk = perk as SpreeModifierPerk;
        if(spreeModifierPerk != null)
        {
            this.durationIncrement = spreeModifierPerk.durationIncrement;
            this.enemiesNeededIncrement = spreeModifierPerk.enemiesNeededIncrement;
            this.secondBetweenEnemiesIncrement = spreeModifierPerk.secondBetweenEnemiesIncrement;
        }
    }

    protected override void InternalApplyToPlayer(PlayerActionManager player, int level)
    {
        var spreeManager = player.GetComponentInChildren<PlayerKillingSpree>();
        // Without a spree component, nothing changes.
        if(spreeManager != null)
        {
            // Adds only the change from the current level, so applying the same level again adds nothing.
            spreeManager.secondsEnabled += durationIncrement * (level - currentLevel);
            // Going from level 1 to 3 with enemiesNeededIncrement -1 lowers the required enemies
            // by 2.
            spreeManager.enemiesToEnable += enemiesNeededIncrement * (level - currentLevel); //Can be negative
            spreeManager.secondsBetweenEnemies += secondBetweenEnemiesIncrement * (level - currentLevel);
        }
    }
}

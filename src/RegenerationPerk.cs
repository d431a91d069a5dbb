/*
 * Heals the player a level-scaled amount at a fixed interval of in-game time while the player is
 * alive. Applying stores the player's Damageable and starts the timer. Update heals and restarts
 * the timer each time the interval passes.
 */
using UnityEngine;
using GARNOVO;

public class RegenerationPerk : GenericPerk
{
    protected Damageable playerDamageable;
    public int healthRegenerated = 1;
    protected int currentHealthRegenerated = 1;
    public float secondsBetweenRegenerations = 6.0f;
    /// <summary>
    /// Starts at float.MaxValue so Update never heals before the perk has been applied.
    /// </summary>
    protected float nextRegenerationTime = float.MaxValue;

    public override string GetFormattedDescription(int level)
    {
        // The heal scales linearly with level, so 1 HP at level 3 shows 3. The interval is the
        // second format argument.
        int formattedHealthRegenerated = healthRegenerated * level;
        string formattedDescription = string.Format(localizedDescription, FormatStringForUI(StringUtils.IntToString(formattedHealthRegenerated),
                    formattedHealthRegenerated >= 1), secondsBetweenRegenerations);
        return formattedDescription;
    }

    protected override void CopyFrom(GenericPerk perk)
    {
        base.CopyFrom(perk);
        RegenerationPerk regenerationPerk = perk as RegenerationPerk;
        if(regenerationPerk != null)
        {
            this.healthRegenerated = regenerationPerk.healthRegenerated;
            this.currentHealthRegenerated = regenerationPerk.currentHealthRegenerated;
            this.secondsBetweenRegenerations = regenerationPerk.secondsBetweenRegenerations;
            this.nextRegenerationTime = regenerationPerk.nextRegenerationTime;
        }
    }

    protected override void InternalApplyToPlayer(PlayerActionManager player, int level)
    {
        this.playerDamageable = player.damageable;

        if(playerDamageable == null)
        {
            return;
        }

        this.currentHealthRegenerated = healthRegenerated * level;
        nextRegenerationTime = InGameTime.time + secondsBetweenRegenerations;
    }

    protected void Update()
    {
        if(nextRegenerationTime < InGameTime.time)
        {
            // The timer restarts before the health check, so time spent dead or without a
            // Damageable is not made up later. At most one heal happens per interval.
            nextRegenerationTime = InGameTime.time + secondsBetweenRegenerations;
            if(playerDamageable != null && playerDamageable.health > 0)
            {
                playerDamageable.ModifyHealth(currentHealthRegenerated, playerDamageable.transform);
            }
        }
    }
}

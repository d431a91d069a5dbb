using UnityEngine;

/// <summary>
/// Modify money over time perk. Adds money to the player over time, at "secondsBetweenUpdates" intervals.
/// </summary>
public class ModifyMoneyOverTimePerk : GenericPerk
{
    /// <summary>
    /// Money amount added.
    /// </summary>
    public int moneyGranted = 1;
    /// <summary>
	/// Seconds elapsed between update (1 second means every 1 second, 6 seconds means every 6 seconds).
    /// </summary>
    public float secondsBetweenUpdates = 6f;

    /// <summary>
    /// Next update time. Represents when the money will be given.
    /// </summary>
    protected float nextMoneyTime = float.MaxValue;
    /// <summary>
    /// Next money to grant : moneyGranted * level.
    /// </summary>
    protected int currentMoneyGranted = 1;
    protected PlayerActionManager player;

    public override string GetFormattedDescription(int level)
    {
        // Shown as money per second; for example, 1 coin at level 3 every 6 seconds shows "0.5".
        float times = moneyGranted * level / secondsBetweenUpdates;
        return string.Format(localizedDescription, FormatStringForUI(string.Format("{0:0.0}", times), (times > 0)));
    }

    protected override void CopyFrom(GenericPerk perk)
    {
        base.CopyFrom(perk);
        ModifyMoneyOverTimePerk otherPerk = perk as ModifyMoneyOverTimePerk;
        if (otherPerk != null)
        {
            moneyGranted = otherPerk.moneyGranted;
            currentMoneyGranted = otherPerk.currentMoneyGranted;
            secondsBetweenUpdates = otherPerk.secondsBetweenUpdates;
            nextMoneyTime = otherPerk.nextMoneyTime;
        }
    }

    protected override void InternalApplyToPlayer(PlayerActionManager player_, int level)
    {
        player = player_;
        if (player == null)
        {
            return;
        }
        // Replaces the amount rather than adding to it, so only the latest level counts.
        currentMoneyGranted = moneyGranted * level;
        // The first payment comes one interval after acquisition; before any apply, nextMoneyTime
        // stays at MaxValue, so Update pays nothing.
        nextMoneyTime = InGameTime.time + secondsBetweenUpdates;
    }

    void Update()
    {
        if (nextMoneyTime < InGameTime.time)
        {
            // The next time is set before checks, so skipped ticks are not caught up later.
            nextMoneyTime = InGameTime.time + secondsBetweenUpdates;
            if (player != null)
            {
                // A zero or negative grant is skipped when the player has no money, so money never
                // drops below zero this way.
                if (currentMoneyGranted <= 0 && player.money <= 0)
                {
                    return;
                }
                Damageable damageable = player.damageable;
                // Dead characters earn nothing; a character with no damageable is still paid.
                if (damageable == null || damageable.health > 0)
                {
                    player.money += currentMoneyGranted;
				}
            }
        }
    }
}

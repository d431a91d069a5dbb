using UnityEngine;

// Allows creating perks that act over several factors. Example: if I want a perk that boots speed and increases health
// I need to create a new class inheriting from GenericPerk that applies this modifications... or just configure an game object
// with several perks inside!
public class MultiPerk : GenericPerk
{
    public GenericPerk[] perks = new GenericPerk[0];

    public override string GetFormattedDescription(int level)
    {
        string formattedDescription = string.Empty;
        for(int i = 0; i < perks.Length; i++)
        {
            formattedDescription += perks[i].GetFormattedDescription(level) + "\n";
        }
        return formattedDescription;
    }

    /// <summary>
    /// Restore and Apply are forwarded to every child with the same level. An empty array makes
    /// this perk do nothing.
    /// </summary>
    public override void Restore(PlayerActionManager player, TeamID team, int level)
    {
        for(int i = 0; i < perks.Length; i++)
        {
            perks[i].Restore(player, team, level);
        }
    }

    protected override void InternalApplyToPlayer(PlayerActionManager player, int level)
    {
        for(int i = 0; i < perks.Length; i++)
        {
            // The team passed on is the player's own teamID.
            perks[i].Apply(player, player.teamID, level);
        }
    }
}

using UnityEngine;

/// <summary>
/// Loot chance perk. This perk increases the probabilities of a loot being spawned if something is destroyed.
/// </summary>
public class LootChancePerk : GenericPerk
{
    /// <summary>
    /// The increment factor to apply.
    /// </summary>
    public float incrementFactor = 0.5f;

    protected override void CopyFrom(GenericPerk perk)
    {
        base.CopyFrom(perk);
        LootChancePerk otherPerk = perk as LootChancePerk;
        if (otherPerk != null)
        {
            incrementFactor = otherPerk.incrementFactor;
        }
    }

    /// <summary>
    /// Increments the probability of a loot to be spawned.
    /// </summary>
    /// <param name="player">Player.</param>
    /// <param name="level">Level.</param>
    protected override void InternalApplyToPlayer(PlayerActionManager player, int level)
    {
        // Changes relative to the previous level; with 0.5, level 0 to 1 multiplies probabilities
        // by 1.5, and 1 to 2 by 2.0 / 1.5.
        float incrementFactor_ = (1.0f + incrementFactor * level) / (1.0f + incrementFactor * currentLevel);
        LootManager manager = LootManager.instance;
        if (manager != null)
        {
            for (int i = 0; i < manager.itemProbabilities.Count; i++)
            {
                LootManager.ProbabilityToPrefab probabilityPair = manager.itemProbabilities[i];
                // The pair is copied, edited and written back, since the entry is stored by value
                // in the list.
                probabilityPair.probability *= incrementFactor_;
                manager.itemProbabilities[i] = probabilityPair;
            }
        }
    }
}

/*
 * Raises a player's maximum and current health by an amount that grows with the player's level.
 */
using UnityEngine;

/// <summary>
/// A level up reward that grant more health to the player.
/// </summary>
public class CharacterLevelUpHealthReward : CharacterLevelUpReward
{
    public float baseExtraLifeGranted = 1.8f;
    public int fixedExtraLifeGranted = 1;
    public float extraLifePowFactor = 0.25f;

    public override void GrantReward(PlayerActionManager player)
    {
        if (player == null)
        {
            return;
        }

        Damageable damageable = player.damageable;

        if (damageable == null)
        {
            return;
        }

        // Example at level 4: 1.8 raised to 0.25 × 4 = 1 gives 1.8, which rounds to 2, plus 1 for
        // a total of 3 health.
        int lifeGranted = Mathf.RoundToInt(Mathf.Pow(baseExtraLifeGranted, extraLifePowFactor * player.currentLevel)) + fixedExtraLifeGranted;

        damageable.initialHealth += lifeGranted;
        // The same amount is added to current health, so the new maximum is filled right away.
        damageable.ModifyHealth(lifeGranted, null);
    }

    protected override void InternalLoadRewardForLevel(int level)
    {
        
    }
}

using UnityEngine;

/// <summary>
/// Health increment perk. Provides health increment and increment per level.
/// Common health increment perks must affect the players and their characters.
/// </summary>
public class HealthIncrementPerk : GenericPerk
{
    /// <summary>
    /// Initial health increment. Represents the minimum health the character gets despite the level.
    /// </summary>
    public int healthIncrement = 20;
    /// <summary>
    /// Increment of health per each level the perk advances.
    /// </summary>
    public int incrementPerLevel = 20;

    /// <summary>
    /// Health the players get at a certain level.
    /// </summary>
    /// <returns>The health amount.</returns>
    /// <param name="level">Level representing growing steps.</param>
    protected int AmountForLevel(int level)
    {
        // Level 0 gives no health, so removing the perk or starting fresh yields a zero delta
        // base.
        if (level == 0) return 0;
        // Level 1 gives healthIncrement and each further level adds incrementPerLevel; with 20 and
        // 20, level 3 gives 20 + 20 × 2 = 60.
        return healthIncrement + incrementPerLevel * (level - 1);
    }

    public override string GetFormattedDescription(int level)
    {
        int amount = AmountForLevel(level);

		// The localized description must hold a {0} placeholder for the coloured amount.
		return string.Format(localizedDescription, FormatStringForUI(amount.ToString(), (amount > 0)));
    }

    /// <summary>
    /// The perk can influence all the scopes.
    /// </summary>
    public override bool CompatibleWithScope(PlayerActionManager.PlayerScope scopeA, PlayerActionManager.PlayerScope scopeB)
    {
        // Always true, so ApplyToPlayer never filters characters out for this perk.
        return true;
    }

    /// <summary>
    /// The perk can influence all the scope combinations.
    /// </summary>
    public override bool CompatibleWithScope(PlayerActionManager.PlayerScope scope_)
    {
        return true;
    }

    protected override void CopyFrom(GenericPerk perk)
    {
        base.CopyFrom(perk);
        HealthIncrementPerk otherPerk = perk as HealthIncrementPerk;
        if (otherPerk != null)
        {
            healthIncrement = otherPerk.healthIncrement;
            incrementPerLevel = otherPerk.incrementPerLevel;
        }
    }

    /// <summary>
    /// Override the <see cref="GenericPerk.RestoreForPlayer(PlayerActionManager, int)"/> because the health gain must be independent for 
    /// each character.
    /// </summary>
    /// <param name="player">Player.</param>
    /// <param name="level">Level.</param>
    protected override void RestoreForPlayer(PlayerActionManager player, int level)
    {
		// The session-stored level this character already received, keyed by perk ID and player
		// ID; 0 means none yet.
		int levelModification = BasePlayerPrefs<SessionPlayerPrefs>.GetInt(GetKeyForPlayerID(player.playerID), 0);
        
        // Only if the character doesn't have the health perk already acquired
        if (levelModification < level) 
        {
            // Applies only when the stored level is lower, so restoring a character twice does not
            // add health twice.
            base.RestoreForPlayer(player, level);
        }
    }

    /// <summary>
    /// Set the level this character is being affected at.
    /// </summary>
    /// <param name="player">Player.</param>
    /// <param name="level">Level.</param>
	protected override void InternalApplyToPlayer(PlayerActionManager player, int level)
    {
        // Only the difference from the current level is added; going from level 1 to 3 with 20/20
        // adds 60 − 20 = 40.
        int amount = AmountForLevel(level) - AmountForLevel(currentLevel);
        int playerID = player.playerID;
        PlayerActionManager.PlayerScope playerScope = player.scope;
        // Uses the base bitmask test, since this class's own override always returns true.
        if (base.CompatibleWithScope(playerScope, scope))
        {
            Damageable damageable = player.damageable;
            if (damageable != null) 
            {
                damageable.initialHealth += amount;
                // Raises both the maximum and the current health, so the gain is usable at once.
                damageable.ModifyHealth(amount, player.transform);
            }
        }
        
        // Stored before updating per-scope data so RestoreForPlayer can later skip this character.
        BasePlayerPrefs<SessionPlayerPrefs>.SetInt(GetKeyForPlayerID(playerID), level);

        PlayerActionManager.PlayerScope[] playerScopes = PlayerActionManager.AllScopesArray;
        for (int i = 0; i < playerScopes.Length; i++)
        {
            PlayerActionManager.PlayerScope aScope = playerScopes[i];
            if (base.CompatibleWithScope(aScope, scope))
            {
                // Each stored character record matching the perk's scope is raised by the same
                // amount.
                CharacterData data = CharacterDataManager.DataForPlayer(playerID, aScope);
                if (data != null) 
                { 
                    data.initialHealth += amount;
		            data.health += amount; 
		        }
		    }
    	}
    }

    /// <summary>
    /// Gets the key to file the player in the <see cref="BasePlayerPrefs{BasePlayerPrefs.SessionPlayerPrefs}"/> from the perk.
    /// </summary>
    /// <returns>The key for the player in the preferences.</returns>
    /// <param name="playerID">Player ID.</param>
    protected string GetKeyForPlayerID(int playerID)
    {
        // For example, perk ID 123 and player 2 give "123_2".
        return string.Format("{0}_{1}", ID, playerID);
    }
}

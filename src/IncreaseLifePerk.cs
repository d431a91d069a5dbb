using UnityEngine;

/// <summary>
/// Increase life perk. Adds lives to the character.
/// </summary>
public class IncreaseLifePerk : GenericPerk
{
    [SerializeField]
    protected int amount = 1;

    protected override void InternalApplyToPlayer(PlayerActionManager player, int level)
    {
        // Lives go into the global character data, not into the player passed in, so the change is
        // the same whichever character applies it.
        CharacterDataManager.instance.ModifyLives(amount * (level - currentLevel));
    }
}

using UnityEngine;

/// <summary>
/// Modify troop time scale perk. Modifies the in game time for the opposite army.
/// </summary>
public class ModifyTroopTimeScalePerk : GenericPerk
{
    /// <summary>
    /// Army affected by the speed of attackers.
    /// </summary>
    protected Army opposingArmy;
    /// <summary>
    /// The reduction ot be subtracted to the opposite army's time scale to modify it. 
    /// </summary>
    [SerializeField]
    protected float reduction = 0.1f;
    /// <summary>
    /// Min time scale that can be applied to the enemy army.
    /// </summary>
    [SerializeField]
    protected float min = 0.8f;
    /// <summary>
    /// Max time scale that can be applied to the enemy army.
    /// </summary>
    [SerializeField]
    protected float max = 1.25f;
    /// <summary>
    /// Total amount actually taken from the enemy time scale, after clamping.
    /// </summary>
    private float appliedReduction = 0f;

    public override string GetFormattedDescription(int level)
    {
        // Shown with the inverted sign, since a slowdown of enemies benefits the player; reduction
        // 0.1 shows as "10".
        return string.Format(localizedDescription, FormatStringForUIInvSign((reduction * 100).ToString(), (reduction > 0)));
    }

    void OnDestroy()
    {
        if (opposingArmy != null)
        {
            // Gives back what was actually taken from the enemy time scale when the perk goes
            // away, after any clamping.
            opposingArmy.timeScale += appliedReduction;
        }
    }

    protected override void InternalApplyToPlayer(PlayerActionManager player, int level)
    {
        float reduction_ = (level - currentLevel) * reduction;
        // The army is looked up on every apply, so it follows the player's current side.
        opposingArmy = Army.GetOpposingArmy(player.army);
        if (opposingArmy != null)
        {
            float before = opposingArmy.timeScale;
            opposingArmy.timeScale -= reduction_;
            // Keeps the enemy time scale within min and max whatever the level.
            opposingArmy.timeScale = Mathf.Clamp(opposingArmy.timeScale, min, max);
            appliedReduction += before - opposingArmy.timeScale;
        }
    }
}

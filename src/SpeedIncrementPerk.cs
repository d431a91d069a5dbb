/*
 * Multiplies the player's maximum speed and acceleration by one plus the level-scaled factor. The
 * previous multiplier is divided out first, and again when the perk is destroyed.
 */
using UnityEngine;

// Gives a percentage of additional speed to the player
public class SpeedIncrementPerk : GenericPerk
{
    public float speedFactor = 0.25f;

    protected float factorApplied;
    protected PlayerMoveController moveController;

    protected void OnDestroy()
    {
        Restore();
    }

    private void Restore()
    {
        // Division undoes the earlier multiply: at factor 1.25 a max speed of 8 became 10 and
        // returns to 8. The zero check avoids dividing by zero, for example when speedFactor is
        // -0.5 at level 2.
        if(moveController != null && !Mathf.Approximately(factorApplied, 0f))
        {
            moveController.maxSpeed /= factorApplied;
            moveController.acceleration /= factorApplied;
        }
    }

    public override string GetFormattedDescription(int level)
    {
        float formattedSpeedFactor = 1.0f + (speedFactor * level);
        // Shows only the extra speed, so 0.25 at level 2 shows 50%.
        return string.Format(localizedDescription, FormatStringForUI(string.Format("{0}%", (formattedSpeedFactor - 1.0f) * 100.0f), formattedSpeedFactor > 1.0f));
    }

    protected override void CopyFrom(GenericPerk perk)
    {
        base.CopyFrom(perk);
        SpeedIncrementPerk speedIncrementPerk = perk as SpeedIncrementPerk;
        if(speedIncrementPerk != null)
        {
            this.speedFactor = speedIncrementPerk.speedFactor;
        }
    }

    protected override void InternalApplyToPlayer(PlayerActionManager player, int level)
    {
        Restore();
        moveController = player.moveController;
        if(moveController == null)
        {
            return;
        }

        // The whole multiplier of the level, as Restore above took the previous one off: 0.25 at
        // level 2 scales by 1.5.
        this.factorApplied = 1.0f + (speedFactor * level);
        moveController.maxSpeed *= factorApplied;
        moveController.acceleration *= factorApplied;
    }
}

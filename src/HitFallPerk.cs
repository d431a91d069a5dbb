/// <summary>
/// Hit fall perk. A perk changes that allows the main player weapon attack to hit falls the character
/// makes. How it works is because the <see cref="CharacterMoveController.canHitFall"/> bool only can be true
/// so it solves the attacks linked chain, and if it could be true, the second or final attacks can be made, depending
/// on the weapon. After the character falls, and despite losing or not the weapon, it becomes false so, when changing
/// of character, it must be restored by adding this perk.
/// </summary>
public class HitFallPerk : AuxiliarWeaponPerk
{
    /// <summary>
    /// Holds the flag value found before this perk forced it on, so Restore can put it back.
    /// </summary>
    protected bool couldHitFallBefore = false;

    protected override void Restore()
    {
        if (player != null && player.moveController != null)
        {
            // Restores the earlier value rather than forcing false.
            player.moveController.canHitFall = couldHitFallBefore;
        }
        base.Restore();
    }

    protected override void InternalApplyToPlayer(PlayerActionManager player, int level)
    {
        base.InternalApplyToPlayer(player, level);
        // Assumes a move controller is present; a null moveController throws here.
        couldHitFallBefore = player.moveController.canHitFall;
        player.moveController.canHitFall = true;
    }
}

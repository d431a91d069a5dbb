/*
 * Gives the player a servo. Each application instantiates the configured servo prefab, parents it
 * to the player's transform and applies it at the given level, so every call adds another
 * instance.
 */
using UnityEngine;
using GARNOVO;

public class ServoPerk : GenericPerk
{
    [SerializeField]
    protected Servo servoPrefab;

    protected override void CopyFrom(GenericPerk perk)
    {
        base.CopyFrom(perk);
        ServoPerk servoPerk = perk as ServoPerk;
        if(servoPerk == null)
        {
            return;
        }

        servoPrefab = servoPerk.servoPrefab;
    }

    protected override void InternalApplyToPlayer(PlayerActionManager player, int level)
    {
        var instance = GameObjectUtils.Instantiate<Servo>(servoPrefab.gameObject, true);
        instance.transform.parent = player.transform;
        instance.ApplyToPlayer(player, level);
    }
}

/*
 * Grows the item-pickup collider on a player's character as the perk gains levels, scaling the
 * first child collider whose object matches itemsLayerMask relative to the previous level so each
 * step replaces the last one.
 */
using UnityEngine;

/// <summary>
/// Item pick range perk. Changes the areas where the item pickers are allocated to increase the range of the attraction.
/// </summary>
public class ItemPickRangePerk : GenericPerk
{
    public LayerMask itemsLayerMask;
    public float increaseFactor = 0.6f;

    protected override void CopyFrom(GenericPerk perk)
    {
        base.CopyFrom(perk);
        ItemPickRangePerk otherPerk = perk as ItemPickRangePerk;
        if (otherPerk != null)
        {
            increaseFactor = otherPerk.increaseFactor;
            itemsLayerMask = otherPerk.itemsLayerMask;
        }
    }

    protected override void InternalApplyToPlayer(PlayerActionManager player, int level)
    {
        Collider2D[] colliders = player.GetComponentsInChildren<Collider2D>();
        Collider2D foundCollider = null;
        for (int i = 0; i < colliders.Length; i++)
        {
            if (itemsLayerMask.ContainsObject(colliders[i].gameObject))
            {
                foundCollider = colliders[i];
                break;
            }
        }
        if (foundCollider != null)
        {
            // Dividing by the old level's factor lets the steps telescope, so after each step the
            // scale is the original times 1 + increaseFactor * level; with 0.6, going from level 1
            // to 2 multiplies by 2.2 / 1.6 = 1.375.
            foundCollider.transform.localScale *= (1.0f + increaseFactor * level) / (1.0f + increaseFactor * currentLevel);
        }
    }
}

/*
 * Gives the player percentage damage reduction for one damage type, or for all of them. It adds a
 * DR_ReduceDamageRatio component to the player's Damageable object and attaches it as a reactor,
 * and returns without change when the player has no Damageable.
 */
using UnityEngine;

public class DamageReductionRatioPerk : GenericPerk
{
    #region Variables
    protected Damageable playerDamageable;

    [Tooltip("Ratio of damage substracted")]
    [SerializeField]
    protected float ratioReduced = 0.1f;

    [Tooltip("Damages it should be applied to")]
    [SerializeField]
    protected DamageType defenseType = DamageType.Everything;
    #endregion

    #region GenericPerk
    public override string GetFormattedDescription(int level)
    {
        float extra = ratioReduced * level;
        if (defenseType == DamageType.Everything)
        {
            // A ratio of 0.1 at level 2 shows "-20%"; for a specific type the type name fills {0}
            // and the value {1}.
            return string.Format(localizedDescription, FormatStringForUIInvSign(string.Format("{0}%", -extra * 100), extra > 0));
        }
        return string.Format(localizedDescription, defenseType.ToString(), FormatStringForUIInvSign(string.Format("{0}%", -extra * 100), extra > 0));
    }

    protected override void CopyFrom(GenericPerk perk)
    {
        base.CopyFrom(perk);
        DamageReductionRatioPerk dPerk = perk as DamageReductionRatioPerk;
        if (dPerk != null)
        {
            this.ratioReduced = dPerk.ratioReduced;
            this.defenseType = dPerk.defenseType;
        }
    }

    protected override void InternalApplyToPlayer(PlayerActionManager player, int level)
    {
        playerDamageable = player.damageable;
        if (playerDamageable == null)
        {
            return;
        }
        // Each call adds a separate component instead of changing one already on the object.
        DR_ReduceDamageRatio reducer = playerDamageable.gameObject.AddComponent<DR_ReduceDamageRatio>();
        reducer.AttachReactorToDamageable(playerDamageable);
        reducer.defenseType = defenseType;
        // The change from the current level, as the reducer added at each level-up keeps its own part.
        reducer.ratio = ratioReduced * (level - currentLevel);
    }
    #endregion
}

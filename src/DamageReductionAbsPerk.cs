/*
 * Gives the player flat damage reduction for one damage type, or for all of them. It adds a
 * DR_ReduceDamageAbs component to the player's Damageable object and attaches it as a reactor.
 * Nothing happens if the player has no Damageable.
 */
using UnityEngine;

public class DamageReductionAbsPerk : GenericPerk
{
    #region Variables
    [Tooltip("Absolute amount of health reduced")]
    [SerializeField]
    protected int amountReduced = 0;

    protected Damageable playerDamageable;

    [Tooltip("Damages it should be applied to")]
    [SerializeField]
    protected DamageType defenseType = DamageType.Everything;
    #endregion

    #region GenericPerk
    public override string GetFormattedDescription(int level)
    {
        int extra = amountReduced * level;
        // With Everything the localized text takes only the value as {0}; otherwise it takes the
        // type name as {0} and the value as {1}.
        if(defenseType == DamageType.Everything)
        {
            // The value is shown negated, so 2 per level at level 3 shows "-6"; the inverse-sign
            // formatter receives whether the reduction is positive.
            return string.Format(localizedDescription, FormatStringForUIInvSign((-extra).ToString(), extra > 0));
        }
        return string.Format(localizedDescription, defenseType.ToString(), FormatStringForUIInvSign((-extra).ToString(), extra > 0));
    }

    protected override void CopyFrom(GenericPerk perk)
    {
        base.CopyFrom(perk);
        DamageReductionAbsPerk dPerk = perk as DamageReductionAbsPerk;
        if (dPerk != null)
        {
            this.amountReduced = dPerk.amountReduced;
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
        DR_ReduceDamageAbs reducer = playerDamageable.gameObject.AddComponent<DR_ReduceDamageAbs>();
        reducer.AttachReactorToDamageable(playerDamageable);
        reducer.defenseType = defenseType;
        // Each application adds the change from the current level: 2 per level at level 3 removes 6 in all.
        reducer.amountReduced = amountReduced * (level - currentLevel);
    }
    #endregion
}

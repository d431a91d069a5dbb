/*
 * Pays the player money for damage they take, at moneyForDamage per point, by listening to the
 * player's Damageable. Fractions of a coin are carried in currentRest between hits, so rounding
 * down loses nothing over time. OnDestroy unhooks the listener.
 */
using UnityEngine;
using GARNOVO;

public class DamageForMoneyPerk : GenericPerk
{
    #region Variables
    public float moneyForDamage = 1;

    protected float currentRest = 0;
    protected PlayerActionManager player;
    #endregion

    #region Monobehaviour
    protected void OnDestroy()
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
        damageable.listenersDamage -= OnPlayerDamaged;
    }
    #endregion

    #region GenericPerk
    public override string GetFormattedDescription(int level)
    {
        return string.Format(localizedDescription, FormatStringForUI(string.Format("{0:0.0}", moneyForDamage), moneyForDamage > 0));
    }

    protected override void CopyFrom(GenericPerk perk)
    {
        base.CopyFrom(perk);
        DamageForMoneyPerk mPerk = perk as DamageForMoneyPerk;
        if (mPerk != null)
        {
            this.moneyForDamage = mPerk.moneyForDamage;
            // The leftover fraction is carried over along with the rate.
            this.currentRest = mPerk.currentRest;
        }
    }

    protected override void InternalApplyToPlayer(PlayerActionManager player_, int level)
    {
        player = player_;
        Damageable damageable = player.damageable;
        if (damageable == null)
        {
            return;
        }
        damageable.listenersDamage -= OnPlayerDamaged; //avoid repeating callback.
        damageable.listenersDamage += OnPlayerDamaged;
        if(currentLevel > 0)
        {
            // Rescales the rate from the current level to the new one, so 1 at level 1 becomes 2
            // at level 2. With currentLevel 0 the rate is left as set.
            moneyForDamage *= (float)level / currentLevel;
        }
    }

    protected void OnPlayerDamaged(Damageable damaged, int amount, Vector3 impactPoint, Vector3 damageDirection)
    {
        if(player == null || amount <= 0)
        {
            return;
        }

        // Example: 3 damage at 0.5 gives 1.5, which pays 1 and keeps 0.5; the next 3 damage gives
        // 2.0 and pays 2.
        float moneyEarned = amount * moneyForDamage + currentRest;
        int intendedMoney = Mathf.FloorToInt(moneyEarned);
        currentRest = moneyEarned - intendedMoney;

        player.money += intendedMoney;
    }
    #endregion
}

/*
 * Heals the player in proportion to the damage dealt by their weapons. The configured perk
 * attaches a new copy of itself to the player, carrying the player's Damageable and ID. That copy
 * adds OnDamageDone to each selected weapon's damage event. Each hit converts damage into health
 * at healthPointsPerMoney damage per health point, carries the fractional remainder to later hits,
 * and plays the heal sound whenever at least one point is given.
 */
using UnityEngine;
using GARNOVO.FMODExtensions;

public class VampireAttackPerk : WeaponModifierPerk
{
    [Tooltip("Played when the weapon damages with the insta kill ability")]
    [SerializeField]
    protected FMODEventWrapper healEvent;

    /// <summary>
    /// The fraction of a health point left over from earlier hits, kept between 0 and 1.
    /// </summary>
    protected float currentRest;

    protected Damageable playerDamageable;
    protected int playerID;

    [Tooltip("Damage points done to get an extra coin")]
    [SerializeField]
    protected int healthPointsPerMoney = 30;

    protected float invHealthPointsPerMoney = 1f;

    public override string GetFormattedDescription(int level)
    {
        float formattedHealthPointsPerCoin = healthPointsPerMoney;
        return string.Format(localizedDescription, FormatStringForUI(string.Format("{0}%", formattedHealthPointsPerCoin), true));
    }

    protected override void CopyFrom(GenericPerk perk)
    {
        base.CopyFrom(perk);
        VampireAttackPerk vampireAttackPerk = perk as VampireAttackPerk;
        if(vampireAttackPerk != null)
        {
            this.healthPointsPerMoney = vampireAttackPerk.healthPointsPerMoney;
            // A negative setting counts as its absolute value, and zero is replaced by a very
            // large divisor so the later division never divides by zero.
            this.healthPointsPerMoney = Mathf.Abs(this.healthPointsPerMoney);
            if(this.healthPointsPerMoney == 0)
            {
                this.healthPointsPerMoney = 10000000;
            }
            this.invHealthPointsPerMoney = 1.0f / healthPointsPerMoney;
            this.playerID = vampireAttackPerk.playerID;
            this.playerDamageable = vampireAttackPerk.playerDamageable;
            // Falls back to looking up the player by the copied ID when no Damageable was carried
            // across.
            if(this.playerDamageable == null)
            {
                PlayerActionManager player = PlayerActionManager.GetPlayerForID(playerID);
                if(player != null)
                {
                    this.playerDamageable = player.damageable;
                }
            }
            this.healEvent = vampireAttackPerk.healEvent;
        }
    }

    protected override void ApplyToWeaponTriggerer(WeaponAttackTriggerer weaponTriggerer, int level)
    {
        Weapon weapon = weaponTriggerer.weapon;
        if(weapon == null)
        {
            return;
        }

        // Subscribes per weapon. RemoveFromWeaponTriggerer takes the same handler off again.
        weapon.damageListeners += OnDamageDone;
    }

    protected override void RemoveFromWeaponTriggerer(WeaponAttackTriggerer weaponTriggerer)
    {
        Weapon weapon = weaponTriggerer.weapon;
        if(weapon == null)
        {
            return;
        }

        weapon.damageListeners -= OnDamageDone;
    }

    protected override WeaponModifierPerk AttachToPlayer(PlayerActionManager player)
    {
        // Stored on this perk before the new component is created, so CopyFrom hands both values
        // to the copy.
        this.playerDamageable = player.damageable;
        this.playerID = player.playerID;
        return player.gameObject.AddComponent<VampireAttackPerk>();
    }

    protected void OnDamageDone(Weapon weapon, Damageable damageable, int amount)
    {
        if(playerDamageable == null)
        {
            return;
        }
        
        // The remainder of earlier hits is added after dividing. For example, 25 damage at 30 per
        // point gives 0.83, and the remainder is kept for the next hit.
        float ratioPassed = (float)amount / healthPointsPerMoney + currentRest;
        // A second 25-damage hit at 30 per point brings the total to 1.67, which heals 1 and keeps
        // 0.67.
        int healthGiven = Mathf.FloorToInt(ratioPassed);
        currentRest = ratioPassed - healthGiven; // 8 * 0.1f = 0.8f

        if(healthGiven == 0)
        {
            return;
        }

        healEvent.StartAt(playerDamageable.transform.position, false);
        // The damaged target is passed as the source of the heal. With no target, the player's own
        // transform is used instead.
        Transform victimTransform = null;
        if(damageable != null)
        {
            victimTransform = damageable.transform;
        }
        else
        {
            victimTransform = this.player.transform;
        }
        playerDamageable.ModifyHealth(healthGiven, victimTransform);
    }
}

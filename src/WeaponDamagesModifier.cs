/*
 * While its DamageModifier effect is applied, gives every damage entry of the weapon one damage
 * type and raises the weapon's damage amounts by damageAmountIncrease; restoring puts back the
 * saved types and takes the increase off.
 */
using UnityEngine;

public class WeaponDamagesModifier : DamageModifier
{
    [SerializeField]
    public DamageType damageType;

    public int       damageAmountIncrease;
    protected DamageType[] previousDamagesTypes = new DamageType[0];
    protected override void RestoreEffect()
    {
        for(int i = 0; i < weapon.damages.Length; i++)
        {
            Damage damage = weapon.damages[i];
            if(damage == null) continue;


            weapon.damages[i].type = previousDamagesTypes[i];
        }

        weapon.ModifyDamagesAmount(-damageAmountIncrease);
    }

    protected override void ApplyEffect()
    {
        int damageCount = weapon.damages.Length;
        // Types are saved by index, so the damages array must keep its length and order until
        // RestoreEffect.
        previousDamagesTypes = new DamageType[damageCount];
        for(int i = 0; i < damageCount; i++)
        {
            Damage damage = weapon.damages[i];
            previousDamagesTypes[i] = damage.type;
            damage.type = damageType;
        }

        weapon.ModifyDamagesAmount(damageAmountIncrease);
    }
}

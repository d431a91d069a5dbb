/*
 * Describes one damage entry (type, amount, float factor, continuous flag) and static helpers that
 * copy damage arrays into a result array, optionally scaling the amounts by an integer or float
 * power factor. Type matching treats Everything as a wildcard on either side, and each type maps
 * to a display color.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable] // Here only to make it visible in the inspector
public class Damage {

    [SerializeField] public DamageType type;
    [SerializeField] public bool isContinuous;
    public int amount = 1;
    public float factor = 1;

    public Damage() {
        amount = 1;
        type = DamageType.Normal;
    }

    /// <summary>
    /// With a null source, the field initializer values remain. The factor is not copied here;
    /// CopyTo copies it along with the other fields.
    /// </summary>
    public Damage(Damage other) {

        if (other == null) {
            return;
        }

        amount = other.amount;
        type = other.type;
        isContinuous = other.isContinuous;
    }

    public virtual int DamageAmountForDamageable(Damageable damageable) {
        return GetRawDamage();
    }

    /// <summary>
    /// The factor is rounded before multiplying, so 1.4 acts as 1 and 1.6 as 2; amount 3 with
    /// factor 1.6 gives 6.
    /// </summary>
    public virtual int GetRawDamage() {
        return amount * Mathf.RoundToInt(factor);
    }

    public static bool CanDamage(DamageType damageType, DamageType target) {
        if (damageType == target || damageType == DamageType.Everything || target == DamageType.Everything) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// A null result first aliases the source. With factor 1 and no cloning requested, it returns
    /// at once and leaves result as given or aliased. A new array is allocated when result is the
    /// source or has another length, so source entries are not overwritten. Any factor other than 1
    /// forces fresh Damage objects whose amounts are multiplied, so amount 4 with factor 3 becomes
    /// 12.
    /// </summary>
    public static void TransferDamages(Damage[] damages, ref Damage[] result, int chargedPowerFactor, bool shouldCloneToNew = true) {
        if (result == null) {
            result = damages;
        }

        bool forceClone = chargedPowerFactor != 1;

        if (!shouldCloneToNew && !forceClone) {
            return;
        }

        bool shouldCreateNew = forceClone;

        int length = damages.Length;
        if (shouldCloneToNew) {
            if (result == damages || result.Length != length) {
                shouldCreateNew = true;
                result = new Damage[length];
            }
        } else if (result.Length != length || result == damages) {
            shouldCreateNew = true;
            result = new Damage[length];
        }

        for (int i = 0; i < length; i++) {
            Damage damage = damages[i];
            Damage resultDamage = result[i];
            if (resultDamage == null || shouldCreateNew) {
                resultDamage = new Damage(damage);
            }
            damages[i].CopyTo(resultDamage);
            if (forceClone) {
                resultDamage.amount *= chargedPowerFactor;
            }
            result[i] = resultDamage;
        }
    }

    /// <summary>
    /// Works like TransferDamages but compares the float factor with Mathf.Approximately and rounds
    /// after scaling, so 5 × 1.5 = 7.5 becomes 8. When cloning is off and result aliases the source
    /// with the same length, no new array is made and the scaled copies are written back into the
    /// source array.
    /// </summary>
    public static void TransferDamagesWithFloatFactor(Damage[] damages, ref Damage[] result, float factor, bool shouldCloneToNew = true) {
        if (result == null) {
            result = damages;
        }

        bool forceClone = !Mathf.Approximately(factor, 1);

        if (!shouldCloneToNew && !forceClone) {
            return;
        }

        bool applyFactor = forceClone;

        int length = damages.Length;
        if (shouldCloneToNew) {
            if (result == damages || result.Length != length) {
                forceClone = true;
                result = new Damage[length];
            }
        } else if (result.Length != length) {
            forceClone = true;
            result = new Damage[length];
        }

        for (int i = 0; i < length; i++) {
            Damage damage = damages[i];
            Damage resultDamage = result[i];
            if (resultDamage == null || forceClone) {
                resultDamage = new Damage(damage);
            }
            damages[i].CopyTo(resultDamage);
            if (applyFactor) {
                resultDamage.amount = Mathf.RoundToInt(resultDamage.amount * factor);
            }
            result[i] = resultDamage;
        }
    }

    private void CopyTo(Damage damage) {
        damage.type = type;
        damage.amount = amount;
        damage.isContinuous = isContinuous;
        damage.factor = factor;
    }

    /// <summary>
    /// Only Plasma and Corrosive have their own colors; every other type, Everything included,
    /// falls back to white.
    /// </summary>
    public static Color ColorForDamageType(DamageType type) {
        switch (type) {
            case DamageType.Plasma:
                return new Color(95f / 255f, 1, 0);
            case DamageType.Corrosive:
                return new Color(1, 0.1f, 0);
            case DamageType.Everything:
                return Color.white;
            default:
                return Color.white;
        }
    }
}

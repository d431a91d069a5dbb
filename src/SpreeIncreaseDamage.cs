using System.Collections.Generic;
using UnityEngine;

public class SpreeIncreaseDamage : MonoBehaviour
{
    [SerializeField]
    protected PlayerKillingSpree spree;

    [SerializeField]
    protected Animator animator;

    /// <summary>
    /// Used both to apply and to revert, so it must not change while weapons are boosted, or the
    /// revert subtracts a different amount than was added.
    /// </summary>
    public int additionalDamage = 2;

    protected List<Weapon> weaponsModified = new List<Weapon>();

    [Tooltip("Roles of the weapons that get its damage modified")]
    [SerializeField]
    protected WeaponItemOnSale.WeaponRole[] rolesApplied = new WeaponItemOnSale.WeaponRole[0];

    protected void Start()
    {
        if (spree == null)
        {
            return;
        }

        spree.enabledListeners += OnSpreeEnabled;
        spree.disabledListeners += OnSpreeDisabled;
    }

    protected void OnDestroy()
    {
        if (spree == null)
        {
            return;
        }

        OnSpreeDisabled(spree, spree.player);

        spree.enabledListeners -= OnSpreeEnabled;
        spree.disabledListeners -= OnSpreeDisabled;
    }

    protected void OnSpreeEnabled(PlayerKillingSpree spree, PlayerActionManager player)
    {
        CharacterInventory inventory = player.inventory;
        foreach (WeaponItemOnSale.WeaponRole role in rolesApplied)
        {
            WeaponAttackTriggerer attackTriggerer = inventory.GetActiveWeaponForRole(role);
            // When a role has no single active weapon, only the Auxiliar role falls back to the
            // whole list of active auxiliary weapons; other roles are skipped.
            if (attackTriggerer == null)
            {
                if (role == WeaponItemOnSale.WeaponRole.Auxiliar)
                {
                    List<WeaponAttackTriggerer> auxiliarList = inventory.GetActiveAuxiliarWeapons();
                    foreach (WeaponAttackTriggerer auxiliar in auxiliarList)
                    {
                        if (auxiliar == null)
                        {
                            continue;
                        }

                        ApplyToWeapon(auxiliar.weapon);
                    }
                }

                // Skips the single-weapon path, which would dereference the null triggerer.
                continue;
            }

            ApplyToWeapon(attackTriggerer.weapon);
        }

        if (animator != null)
        {
            animator.SetTrigger(HashedParameters.TR_SHOW);
        }
    }

    protected void OnSpreeDisabled(PlayerKillingSpree spree, PlayerActionManager player)
    {
        for (int i = 0; i < weaponsModified.Count; i++)
        {
            RevertWeapon(weaponsModified[i]);
        }

        // Cleared so the next spree starts from an empty record and boosts every weapon again.
        weaponsModified.Clear();

        // This path also runs from OnDestroy, so the hide trigger goes only to an animator that is
        // still active and enabled.
        if (animator != null && animator.isActiveAndEnabled)
        {
            animator.SetTrigger(HashedParameters.TR_HIDE);
        }
    }

    protected void ApplyToWeapon(Weapon weapon)
    {
        // Stops a weapon that is listed under two roles from being boosted twice.
        if (weapon == null || weaponsModified.Contains(weapon))
        {
            return;
        }

        weaponsModified.Add(weapon);
        weapon.ModifyDamagesAmount(additionalDamage);
    }

    protected void RevertWeapon(Weapon weapon)
    {
        if (weapon == null)
        {
            return;
        }

        weapon.ModifyDamagesAmount(-additionalDamage);
    }
}

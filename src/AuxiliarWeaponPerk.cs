/*
 * Spawns a weapon from a prefab as a child of the player and registers it as the player's
 * auxiliary weapon, keeping one such weapon per perk component. Each application first runs
 * Restore, which unregisters and destroys the weapon spawned before. OnDestroy runs Restore too,
 * so the weapon leaves with the perk.
 */
using UnityEngine;
using GARNOVO;

public class AuxiliarWeaponPerk : GenericPerk
{
    #region Variables
    [Tooltip("Prefab of the weapon to attach to the player")]
    [SerializeField]
    protected WeaponAttackTriggerer weaponPrefab;
    protected WeaponAttackTriggerer weaponTriggerer;
    protected PlayerActionManager player;
    #endregion

    #region Monobehaviour
    protected void OnDestroy()
    {
        Restore();
    }
    #endregion

    #region Private
    /// <summary>
    /// Unregisters from the player before destroying, so the player drops the triggerer while its
    /// object still exists.
    /// </summary>
    protected virtual void Restore()
    {
        if(player != null)
        {
            player.RemoveAuxiliarTriggerer(weaponTriggerer);
        }
        if (weaponTriggerer != null)
        {
            Destroy(weaponTriggerer.gameObject);
        }
    }
    #endregion

    #region GenericPerk
    protected override void CopyFrom(GenericPerk perk)
    {
        base.CopyFrom(perk);
        AuxiliarWeaponPerk auxPerk = perk as AuxiliarWeaponPerk;
        if (auxPerk != null)
        {
            // Only the prefab is copied; the spawned instance stays with the source perk.
            this.weaponPrefab = auxPerk.weaponPrefab;
        }
    }

    protected override void InternalApplyToPlayer(PlayerActionManager player, int level)
    {
        Restore();

        this.player = player;
        weaponTriggerer = GameObjectUtils.Instantiate<WeaponAttackTriggerer>(weaponPrefab.gameObject, true, player.transform);
        // If instantiation yields null, the player reference is still kept but nothing is assigned
        // to it.
        if (weaponTriggerer == null)
        {
            return;
        }

        weaponTriggerer.transform.localPosition = Vector3.zero;
        player.AssignWeaponTriggerer(weaponTriggerer, WeaponItemOnSale.WeaponRole.Auxiliar);
    }
    #endregion

    #region Public
    public WeaponAttackTriggerer GetTriggerer()
    {
        return weaponTriggerer;
    }
    #endregion
}

/*
 * Keeps the clip uses of a player weapon and its inventory counterpart in step. Assigning either
 * weapon caches its clip loader, then copies the current and total remaining uses from the
 * inventory loader to the player loader. Disabling the component copies them back the other way.
 */
using UnityEngine;

/** Duplicate various elements from a player weapon to a proxy weapon. */
public class WeaponProxyDuplicator : MonoBehaviour
{
    protected Weapon mPlayerWeapon;
    protected Weapon mInventoryWeapon;

    protected WeaponClipLoader playerClipLoader;
    protected WeaponClipLoader inventoryClipLoader;

    public Weapon playerWeapon
    {
        get { return mPlayerWeapon; }
        set
        {
            mPlayerWeapon = value;
            if (mPlayerWeapon != null)
            {
                playerClipLoader = mPlayerWeapon.clipLoader;
            }
            UpdateWeaponUses();
        }
    }

    public Weapon inventoryWeapon
    {
        get { return mInventoryWeapon; }
        set
        {
            mInventoryWeapon = value;
            if (mInventoryWeapon != null)
            {
                inventoryClipLoader = mInventoryWeapon.clipLoader;
            }
            UpdateWeaponUses();
        }
    }

    private void Start()
    {
        UpdateWeaponUses();
    }

    protected void UpdateWeaponUses()
    {
        // Nothing is copied until both loaders are known, so the two setters may run in either
        // order.
        if (inventoryClipLoader == null || playerClipLoader == null) return;

        playerClipLoader.currentNumberOfUses = inventoryClipLoader.currentNumberOfUses;
        // The current uses are copied first, then the total uses left go through the loader's
        // setter.
        playerClipLoader.SetTotalUsesLeft( inventoryClipLoader.totalUsesLeft);
    }

    private void OnDisable()
    {
        // The copy-back is skipped unless both weapons are assigned.
        if (inventoryWeapon == null || playerWeapon == null) return;

        inventoryClipLoader.currentNumberOfUses = playerClipLoader.currentNumberOfUses;
        inventoryClipLoader.SetTotalUsesLeft( playerClipLoader.totalUsesLeft);
    }
}

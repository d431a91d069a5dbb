/*
 * Serves as a HookWeapon's tip or target. Initialize links it to the weapon and hands its animator
 * over as the weapon's muzzleAnimator. Its OnDestroy tells the weapon, which then rebuilds the
 * missing part; OnWeaponDestroyed clears that link first, so a dying weapon is not called back.
 */
using UnityEngine;

//behaviour for objects that work as tip or target in a HookWeapon
public class HookWeaponComponent : MonoBehaviour
{
    [SerializeField] protected HookWeapon    hookWeapon;

    [SerializeField] protected bool destroyOnDisable = false;

    [SerializeField] protected Animator  animator;

    public virtual Vector3 position
    {
        get{ return transform.position; }
        set{ transform.position = value; }
    }

    void OnDestroy()
    {
        if(hookWeapon != null)
        {
            hookWeapon.HookComponentDestroyed(this);
        }
    }

    public virtual void Initialize(HookWeapon weapon)
    {
        this.hookWeapon         = weapon;
        weapon.muzzleAnimator   = this.animator;
    }

    public virtual void WillEnable(HookWeapon hookWeapon)
    {
        this.enabled = true;
    }

    public virtual void WillDisable(HookWeapon weapon)
    {
        if(destroyOnDisable)
        {
            // Destroying instead of disabling also triggers OnDestroy, so a weapon still linked
            // rebuilds this part.
            Destroy(this.gameObject);
        }else
        {
            this.enabled = false;
        }
    }

    public virtual void OnWeaponDestroyed(HookWeapon hookWeapon)
    {
        this.hookWeapon    = null;
        Destroy(this.gameObject);
    }
}

/*
 * Pushes a Rigidbody2D backwards along the weapon's facing each time the weapon attacks, with an
 * impulse that grows with the attack's charge. Start picks one of two handlers by whether the
 * weapon is a ProjectilesWeapon, which aims from its muzzle, and OnDestroy removes the same one.
 */
using UnityEngine;


public class WeaponRecoil : MonoBehaviour
{
    [SerializeField]
    protected Weapon weapon;
    protected ProjectilesWeapon projectilesWeapon;

    [SerializeField]
    protected Rigidbody2D   rigidbody;
    [SerializeField]
    protected float         recoil = 1f;
    [SerializeField]
    protected float         chargeFactor = 5f;

    protected virtual void Start()
    {
        projectilesWeapon = weapon as ProjectilesWeapon;
        if(projectilesWeapon == null)
            weapon.attackListeners += OnWeaponAttacked;
        else
            weapon.attackListeners += OnProjectilesWeaponAttacked;
    }
    protected virtual void Reset()
    {
        if(weapon == null)
        {
            weapon = GetComponent<Weapon>();
        }

        if(rigidbody == null)
        {
            rigidbody = GetComponent<Rigidbody2D>();
        }
    }
    void OnDestroy()
    {
        if(weapon == null) return;

        // projectilesWeapon is set in Start, so this removes the handler Start added.
        if(projectilesWeapon == null)
            weapon.attackListeners -= OnWeaponAttacked;
        else
            weapon.attackListeners -= OnProjectilesWeaponAttacked;
    }
    void OnWeaponAttacked(Weapon weapon, float chargedRatio)
    {
        ApplyRecoil(chargedRatio, 1f, weapon.transform);
    }
    void OnProjectilesWeaponAttacked(Weapon weapon, float chargedRatio)
    {
        ApplyRecoil(chargedRatio, 1f, projectilesWeapon.weaponMuzzle);
    }

    protected virtual void ApplyRecoil(float chargedRatio, float factor, Transform weaponTransform)
    {
        // transform.right is the local x axis; its negative points opposite the facing.
        Vector3 direction = -weaponTransform.right;
        // Scales recoil by the Lerp helper's blend of 1 and chargeFactor at chargedRatio, times
        // the caller's factor.
        float recoilForce = recoil * GARNOVO.Math.Math.Lerp(1f, chargeFactor, chargedRatio) * factor;

        rigidbody.AddForce((Vector2)direction * recoilForce, ForceMode2D.Impulse);
    }
}

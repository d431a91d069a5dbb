/*
 * Each time the weapon attacks, spawns an effect from the EffectInstantiator and places it at the
 * muzzle of a ProjectilesWeapon or at the weapon's own transform otherwise. The weapon property
 * moves the attack subscription and picks that transform; Start runs it on the serialized weapon
 * and OnDestroy removes the handler.
 */
using UnityEngine;

public class WeaponEffectInstantiator : MonoBehaviour
{
    [SerializeField]
    protected Weapon weaponForEffect;
    [SerializeField]
    protected bool criticOnly;
    [SerializeField]
    protected EffectInstantiator effectInstantiator;
    protected Transform referenceTransform;


    public Weapon weapon
    {
        get
        {
            return weaponForEffect;
        }
        set
        {
            if(weaponForEffect != null) weaponForEffect.attackListeners -= OnWeaponAttacked;

            weaponForEffect = value;

            if(weaponForEffect != null)
            {
                ProjectilesWeapon projectiles = weaponForEffect as ProjectilesWeapon;
                if(projectiles != null)
                {
                    // The muzzle is read once here, so a later change to weaponMuzzle is seen only
                    // after weapon is assigned again.
                    referenceTransform = projectiles.weaponMuzzle;
                }
                else
                {
                    referenceTransform = weaponForEffect.transform;
                }

                weaponForEffect.attackListeners += OnWeaponAttacked;
            }
        }
    }

    void Start()
    {
        weapon = weaponForEffect;
    }
    void OnDestroy()
    {
        weapon = null;
    }

    void Reset()
    {
        if(weapon == null) weapon = GetComponent<Weapon>();
        if(effectInstantiator == null) effectInstantiator = GetComponent<EffectInstantiator>();
    }

    protected void OnWeaponAttacked(Weapon weapon, float chargedRatio)
    {
        RecyclableObject effect = null;

        // With criticOnly set, only a full charge (ratio 1 or more) spawns an effect; 0.99 is
        // skipped.
        if(criticOnly && chargedRatio < 1f) return;
        effect = effectInstantiator.CreateEffect();
        effect.transform.position = referenceTransform.position;
        effect.transform.rotation = referenceTransform.rotation;
    }
}

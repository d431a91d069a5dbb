using UnityEngine;

public class TankActionManager : PlayerActionManager
{
    public Animator turretAnimator;

    public bool enableBasicWeapon = true;

    public Transform basicWeaponMuzzle;

    /// <summary>
    /// Backing flags for the canShoot properties; writing the fields directly skips the triggerer
    /// updates the setters perform.
    /// </summary>
    protected bool mCanShootBasicWeapon = true;

    protected bool mCanShootSecondaryWeapon = true;

    protected bool mCanShootSupportWeapon = true;

    /// <summary>
    /// Animator parameter id hashed once and shared by all instances.
    /// </summary>
    public static int hashed_I_Orientation = Animator.StringToHash("I_Orientation");

    public bool canShootBasicWeapon
    {
        get
        {
            return mCanShootBasicWeapon;
        }
        set
        {
            mCanShootBasicWeapon = value;
            // Only the input-driven triggerer type is toggled; for any other type the setter only
            // records the flag.
            WeaponAttackTriggererWithInput weaponAttackTriggererWithInput = basicWeaponTriggerer as WeaponAttackTriggererWithInput;
            if (weaponAttackTriggererWithInput != null)
            {
                weaponAttackTriggererWithInput.gameObject.SetActive(value);
                if (!value)
                {
                    // Detaches input only if it is this manager's own, so input assigned by
                    // something else is left alone.
                    if (weaponAttackTriggererWithInput.userInput == userInput)
                    {
                        weaponAttackTriggererWithInput.userInput = null;
                    }
                }
                else
                {
                    weaponAttackTriggererWithInput.userInput = userInput;
                }
            }
        }
    }

    public bool canShootSecondaryWeapon
    {
        get
        {
            return mCanShootSecondaryWeapon;
        }
        set
        {
            mCanShootSecondaryWeapon = value;
            WeaponAttackTriggererWithInput weaponAttackTriggererWithInput = specialWeaponTriggerer as WeaponAttackTriggererWithInput;
            if (weaponAttackTriggererWithInput != null)
            {
                weaponAttackTriggererWithInput.gameObject.SetActive(value);
                if (!value)
                {
                    if (weaponAttackTriggererWithInput.userInput == userInput)
                    {
                        weaponAttackTriggererWithInput.userInput = null;
                    }
                }
                else
                {
                    weaponAttackTriggererWithInput.userInput = userInput;
                }
            }
        }
    }

    public bool canShootSupportWeapon
    {
        get
        {
            return mCanShootSupportWeapon;
        }
        set
        {
            mCanShootSupportWeapon = value;
            WeaponAttackTriggererWithInput weaponAttackTriggererWithInput = supportWeaponTriggerer as WeaponAttackTriggererWithInput;
            if (weaponAttackTriggererWithInput != null)
            {
                weaponAttackTriggererWithInput.gameObject.SetActive(value);
                if (!value)
                {
                    if (weaponAttackTriggererWithInput.userInput == userInput)
                    {
                        weaponAttackTriggererWithInput.userInput = null;
                    }
                }
                else
                {
                    weaponAttackTriggererWithInput.userInput = userInput;
                }
            }
        }
    }

    protected override void OnKeyEvent(ActionKey actionKey, KeyState keyState)
    {
        if (actionKey == ActionKey.Switch)
        {
            return;
        }

        base.OnKeyEvent(actionKey, keyState);
    }

    protected override void OnJoystickEvent(Vector3 rawMovement)
    {
        // The float.Epsilon threshold makes practically any nonzero movement count as a direction.
        Directions directions = DirectionUtilities.VectorToDirection(rawMovement, float.Epsilon);
        if (directions != Directions.None && turretAnimator != null)
        {
            // The turret angle comes from userInput.directionalInput, not from rawMovement.
            Vector3 direction = new Vector2(userInput.directionalInput.x, userInput.directionalInput.y);
            // 57.29578 converts radians to degrees, giving an angle from -180 to 180.
            float angle = Mathf.Atan2(direction.y, direction.x) * 57.29578f;
            // Maps the angle to 0..8: right (0°) gives 4, up (90°) gives 6, down (-90°) gives 2,
            // and left gives 8, or 0 at -180°.
            int value = Mathf.RoundToInt(Mathf.Lerp(0f, 8f, 0.5f + angle / 360f));
            turretAnimator.SetInteger(hashed_I_Orientation, value);
        }

        // All three triggerers rotate whether or not a turret animator is set.
        if (basicWeaponTriggerer != null)
        {
            basicWeaponTriggerer.UpdateRotation(rawMovement, true);
        }

        if (specialWeaponTriggerer != null)
        {
            specialWeaponTriggerer.UpdateRotation(rawMovement, true);
        }

        if (supportWeaponTriggerer != null)
        {
            supportWeaponTriggerer.UpdateRotation(rawMovement, true);
        }
    }

    public override void RevertWeapons()
    {
        // After the base revert, the special triggerer is reactivated and its weapon is given
        // weaponAnimator as its attacker animator.
        base.RevertWeapons();
        if (specialWeaponTriggerer != null)
        {
            specialWeaponTriggerer.gameObject.SetActive(true);
            if (specialWeaponTriggerer.weapon != null)
            {
                specialWeaponTriggerer.weapon.attackerAnimator = weaponAnimator;
            }
        }
    }

    public override void AssignWeaponTriggerer(WeaponAttackTriggerer weaponTriggerer, WeaponItemOnSale.WeaponRole role = WeaponItemOnSale.WeaponRole.Secondary)
    {
        base.AssignWeaponTriggerer(weaponTriggerer, role);
        if (weaponTriggerer != null)
        {
            // Only Basic triggerers are reparented; the others keep their current parent, and the
            // reset below applies relative to it.
            if (role == WeaponItemOnSale.WeaponRole.Basic && basicWeaponMuzzle != null)
            {
                weaponTriggerer.transform.parent = basicWeaponMuzzle;
            }

            // Zeroing the local pose puts the triggerer exactly on its parent's origin, such as
            // the muzzle.
            weaponTriggerer.transform.localPosition = Vector3.zero;
            weaponTriggerer.transform.localRotation = Quaternion.identity;

            weaponTriggerer.gameObject.SetActive(true);
        }
    }

    protected override void RemoveWeaponTriggerer(WeaponAttackTriggerer weaponTriggerer, WeaponItemOnSale.WeaponRole role, bool destroyTriggerer)
    {
        // Do nothing, as we don't want destroy our base turret weapons
    }

    /// <summary>
    /// Basic and CloseCombat share Shot, and any role not listed also falls back to Shot.
    /// </summary>
    protected override ActionKey KeyForWeaponRole(WeaponItemOnSale.WeaponRole role)
    {
        switch (role)
        {
            case WeaponItemOnSale.WeaponRole.Basic:
            case WeaponItemOnSale.WeaponRole.CloseCombat:
                return ActionKey.Shot;

            case WeaponItemOnSale.WeaponRole.Secondary:
                return ActionKey.Grenade;

            case WeaponItemOnSale.WeaponRole.Support:
                return ActionKey.Use;

            default:
                return ActionKey.Shot;
        }
    }
}

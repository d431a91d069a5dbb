using UnityEngine;
using GARNOVO;

/// <summary>
/// Asset holding a character's names, icons, colors and animator overrides.
/// </summary>
[CreateAssetMenu(fileName = "CharacterAppearanceManager", menuName = "Character Data/Appearance")]
public class CharacterAppearanceManager : ScriptableObject
{
    public string characterName;

    public string characterFullName;

    public string characterInitials;

    /// <summary>
    /// The speech color used when this character has spoken
    /// </summary>
    public Color speechColor;

    public AnimatorOverrideController bodyOverrideController;

    /// <summary>
    /// the animations used when activating the immune flip skill
    /// </summary>
    public AnimatorOverrideController immuneFlipOverrideController;

    /// <summary>
    /// Used by the character icons in the UI when it is talking
    /// </summary>
    [Tooltip("Used in the UI when players are talking")]
    public AnimatorOverrideController talkingUIController;

    public Sprite iconSprite;
    public Sprite iconSpriteDead;

    public string iconSpriteName;
    public string iconSpriteNameDead;

    public WeaponAppearanceCollection weaponAppearance;

    [System.Serializable]
    public class WeaponSkins
    {
        public Weapon.WeaponType weaponType;

        public AnimatorOverrideController overrideController;
    }

    [SerializeField]
    public WeaponSkins[] skins = new WeaponSkins[0];

    // Change weapons on the character to match
    public void LoadAppearanceForWeapon(Weapon.WeaponType weaponType_, Animator animator)
    {
        if (animator == null) return;

        for (int i = 0; i < skins.Length; i++)
        {
            var skin = skins[i];
            if (skin.weaponType == weaponType_)
            {
                // Skips reapplying an override that is already active.
                if (animator.runtimeAnimatorController != skin.overrideController)
                    animator.OverrideRuntimeController(skin.overrideController);

                return;
            }
        }
    }

    // Change the general skin of the character to match
    public void LoadAppearanceForBody(Animator animator)
    {
        // A missing body override leaves the animator unchanged.
        if (animator != null && animator.runtimeAnimatorController != bodyOverrideController
            && bodyOverrideController != null)
        {
            animator.OverrideRuntimeController(bodyOverrideController);
        }
    }

    public void LoadAppearanceForImmunePerk(Animator animator)
    {
        // Applies only when set and not already active.
        if (animator != null && animator.runtimeAnimatorController != immuneFlipOverrideController
            && immuneFlipOverrideController != null)
        {
            animator.OverrideRuntimeController(immuneFlipOverrideController);
        }
    }

    public void LoadTalkingUIAppearance(Animator animator)
    {
        // Leaves the animator as is without a talking controller.
        if (animator != null && animator.runtimeAnimatorController != talkingUIController && talkingUIController != null)
        {
            animator.OverrideRuntimeController(talkingUIController);
        }
    }
}

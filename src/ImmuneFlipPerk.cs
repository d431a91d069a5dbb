using UnityEngine;
using GARNOVO;

/// <summary>
/// Immune flip perk. This perk is used to create a sort of commercial shield. When the
/// character makes the finish flip, the enemy can be avoided by a chance the flip adds.
/// </summary>
public class ImmuneFlipPerk : GenericPerk
{
    /// <summary>
	/// Prefab of the animator that have the effect (ie: particles, and others).
    /// </summary>
	[Tooltip("Prefab of the animator that have the effect")]
    [SerializeField]
	protected Animator effectPrefab;
    /// <summary>
	/// Chances to avoid the hit when performing the flip.
    /// </summary>
	[Tooltip("Chances to avoid the hit when performing the flip")]
    public float avoidChance = 0.65f;

    public override string GetFormattedDescription(int level)
    {
        float newChance = avoidChance;
		// The chance is a 0..1 fraction shown as a percentage, so 0.65 shows as "65%"; the level
		// does not change it.
		return string.Format(localizedDescription, FormatStringForUI(string.Format("{0}%", newChance * 100), (newChance > 0)));
    }

    protected override void CopyFrom(GenericPerk perk)
    {
        base.CopyFrom(perk);
        ImmuneFlipPerk perk_ = perk as ImmuneFlipPerk;
        if (perk_ != null)
        {
            avoidChance = perk_.avoidChance;
        }
    }

    /// <summary>
    /// Attachs the immune flip damageable reactor to the player. Additionally, if the character has
    /// special commercial shield skins, it loads them too.
    /// </summary>
    /// <param name="player">Player.</param>
    /// <param name="level">Level.</param>
    protected override void InternalApplyToPlayer(PlayerActionManager player, int level)
    {
        // Each call adds another reactor component, so applying several times stacks reactors on
        // the player.
        DR_ImmuneFlip flipReactor = player.gameObject.AddComponent<DR_ImmuneFlip>();
        if (flipReactor != null)
        {
            flipReactor.moveController = player.moveController;
            flipReactor.avoidChance = avoidChance;
            if (effectPrefab != null)
            {
                // The effect is parented under the player and reset to the local origin, unit
                // scale and no rotation so it follows the character.
                Animator instantiated = GameObjectUtils.Instantiate<Animator>(effectPrefab.gameObject, true, player.transform);
                if (instantiated != null)
                {
                    instantiated.transform.localPosition = Vector3.zero;
                    instantiated.transform.localScale = Vector3.one;
                    instantiated.transform.localRotation = Quaternion.identity;
                }
                flipReactor.effectAnimator = instantiated;
            }
            flipReactor.AttachReactorToDamageable(player.damageable);
        }

        CharacterAppearanceManager manager = player.appearanceManager;
        // Characters without an appearance manager keep their normal skin.
        if (manager == null)
            return;

        // Load the special shield skin
        manager.LoadAppearanceForImmunePerk(player.animator);
    }
}

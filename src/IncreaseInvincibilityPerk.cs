using UnityEngine;

/// <summary>
/// Increase invincibility perk. This perk uses the game's invincibility reactor, <see cref="DR_TemporaryInvincible"/>, to protect
/// the character while performing the finish flip, in order not to be damaged.
/// </summary>
public class IncreaseInvincibilityPerk : GenericPerk
{
    /// <summary>
    /// Invincibility reactor used to protect the character while performing the flip.
    /// </summary>
    protected DR_TemporaryInvincible invincibilityReactor;
    /// <summary>
    /// Whether the reactor is new, so it is evaluated. If there is no need to add it globally, because there may be more than one of this perk
    /// evolution, this prevents the reactor from being added.
    /// </summary>
    protected bool reactorAdded = false;
    /// <summary>
    /// Seconds to add to the invincibility time.
    /// </summary>
    [SerializeField]
    protected float additionalSeconds = 0.75f;

    public override string GetFormattedDescription(int level)
    {
        // Each level adds additionalSeconds; with 0.75, level 2 shows 1.5 seconds.
        float seconds = level * additionalSeconds;
        return string.Format(localizedDescription, FormatStringForUI(string.Format("{0}", seconds), (seconds > 0)));
    }

    protected override void CopyFrom(GenericPerk perk_)
    {
        base.CopyFrom(perk_);
        IncreaseInvincibilityPerk perk = perk_ as IncreaseInvincibilityPerk;
        if (perk != null)
        {
            additionalSeconds = perk.additionalSeconds;
        }
    }

    protected override void InternalApplyToPlayer(PlayerActionManager player_, int level)
    {
        // Level 0 detaches the reactor only if this perk created it, so a reactor the character
        // already had is kept.
        if(level == 0 && reactorAdded)
        {
            if (invincibilityReactor != null)
            {
                invincibilityReactor.DetachReactor();
            }
            return;
        }
        // An existing reactor on the character is reused instead of adding a second one.
        invincibilityReactor = player_.GetComponentInChildren<DR_TemporaryInvincible>();
        if (invincibilityReactor == null)
        {
            Damageable damageable = player_.damageable;
            if (damageable == null)
                return;

            invincibilityReactor = player_.gameObject.AddComponent<DR_TemporaryInvincible>();
            invincibilityReactor.autoAttachToDamageable = false;
            invincibilityReactor.AttachReactorToDamageable(damageable);
            reactorAdded = true;
            // A newly added reactor starts with its own base time, so one level is counted as
            // covered by it and the bonus uses one level less.
            level--;
        }
        // Only the level change adds or removes time; negative values shorten it.
        int factor = level - currentLevel;
        invincibilityReactor.invincibilityTime += (additionalSeconds * factor);
    }
}

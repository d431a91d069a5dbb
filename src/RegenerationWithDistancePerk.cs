/*
 * Heals the player each time this object has moved a set distance. Update adds each frame's
 * movement to a running total, counting only horizontal movement unless verticalToo is set.
 * UpdateHealth spends that total in whole steps of distanceBetweenRegenerations, healing once per
 * step. Applying stores the player's Damageable, sets the level-scaled heal, clears the total and
 * moves this object to its parent's origin.
 */
using UnityEngine;

// This object will accumulate the distance the player has moved. When it crosses the configured distance, health is regenerated
public class RegenerationWithDistancePerk : GenericPerk
{
    protected float accumulatedDistance;
    protected Damageable playerDamageable;

    [Tooltip("Meters between one regeneration and the next")]
    [SerializeField]
    protected float distanceBetweenRegenerations = 50.0f;
    [Tooltip("Should consider vertical movement too?")]
    [SerializeField]
    protected bool verticalToo = false;

    public int healthRegenerated = 1;
    protected int currentHealthRegenerated = 1;

    protected Vector3 lastPosition = Vector3.zero;

    protected void OnEnable()
    {
        // Resets the reference point on enable, so movement while disabled is not counted as one
        // frame's step.
        lastPosition = transform.position;
    }

    public override string GetFormattedDescription(int level)
    {
        int formattedHealthRegenerated = healthRegenerated * level;
        string formattedDescription = string.Format(localizedDescription, FormatStringForUI(formattedHealthRegenerated.ToString(), formattedHealthRegenerated >= 1),
                    distanceBetweenRegenerations);
        return formattedDescription;
    }

    protected override void CopyFrom(GenericPerk perk)
    {
        base.CopyFrom(perk);
        RegenerationWithDistancePerk regenerationWithDistancePerk = perk as RegenerationWithDistancePerk;
        if(regenerationWithDistancePerk != null)
        {
            this.healthRegenerated = regenerationWithDistancePerk.healthRegenerated;
            this.currentHealthRegenerated = regenerationWithDistancePerk.currentHealthRegenerated;
            this.distanceBetweenRegenerations = regenerationWithDistancePerk.distanceBetweenRegenerations;
            this.accumulatedDistance = regenerationWithDistancePerk.accumulatedDistance;
        }
    }

    protected override void InternalApplyToPlayer(PlayerActionManager player, int level)
    {
        this.playerDamageable = player.damageable;

        if(playerDamageable == null)
        {
            return;
        }
        
        // The heal per step scales linearly with level, so 1 at level 3 gives 3.
        this.currentHealthRegenerated = healthRegenerated * level;
        accumulatedDistance = 0f;
        transform.localPosition = Vector3.zero;
    }

    protected void Update()
    {
        Vector3 currentPosition = transform.position;
        Vector3 deltaPosition = currentPosition - lastPosition;

        if(!verticalToo)
        {
            // Dropping the y component measures horizontal distance only.
            deltaPosition.y = 0f;
        }

        this.accumulatedDistance += deltaPosition.magnitude;
        UpdateHealth(accumulatedDistance);

        lastPosition = currentPosition;
    }

    protected void UpdateHealth(float distanceCovered)
    {
        if(distanceCovered >= distanceBetweenRegenerations)
        {
            // The step is taken off the total even when no heal happens. Distance covered while
            // dead or before the perk was applied is therefore used up.
            accumulatedDistance -= distanceBetweenRegenerations;
            if(playerDamageable != null && playerDamageable.health > 0)
            {
                playerDamageable.ModifyHealth(currentHealthRegenerated, playerDamageable.transform);
            }
            // Recursion handles several steps in one frame: with 50 per step, a total of 120 heals
            // twice and leaves 20.
            UpdateHealth(accumulatedDistance);
        }
    }
}

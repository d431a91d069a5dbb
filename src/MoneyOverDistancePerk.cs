/*
 * Pays the player money each time this perk's object has travelled a set distance, measured from
 * its world position every frame. InternalApplyToPlayer records the player and the per-step payout
 * and moves the object onto its parent's origin; Update adds the frame's horizontal (or full)
 * movement to a running total, and UpdateMoney pays once for each whole step and keeps the
 * remainder for later frames.
 */
using UnityEngine;

/// <summary>
/// Money over distance perk. Rewards the character with money according to the number of meters covered.
/// </summary>
public class MoneyOverDistancePerk : GenericPerk
{
    /// <summary>
    /// Should consider vertical movement too?
    /// </summary>
    [Tooltip("Should consider vertical movement too?")]
    [SerializeField]
    protected bool verticalToo = false;
    /// <summary>
    /// Set to false to just add money, true to increase experience as well
    /// </summary>
    [Tooltip("Set to false to just add money, true to increase experience as well")]
    [SerializeField]
    protected bool addExperienceToo = false;
    /// <summary>
	/// Meters between one income and the next
    /// </summary>
    [Tooltip("Meters between one income and the next")]
    [SerializeField]
    protected float distanceBetweenIncomes = 50;

    protected float accumulatedDistance = 0;

    public int moneyGranted = 1;
    protected int currentMoneyGranted = 1;
    protected PlayerActionManager player;
    protected Vector3 lastPosition = Vector3.zero;

    /// <summary>
    /// Resets the reference point so that the first frame after enabling doesn't count a jump from
    /// wherever the object was before.
    /// </summary>
    void OnEnable()
    {
        lastPosition = transform.position;
    }

    public override string GetFormattedDescription(int level)
    {
        int gold = moneyGranted * level;
        // The second format argument is distanceBetweenIncomes, so the localized text can show the
        // step length as placeholder {1}.
        string formattedString = string.Format(localizedDescription, FormatStringForUI(gold.ToString(), (gold >= 1)), distanceBetweenIncomes);
        return formattedString;
    }

    protected override void CopyFrom(GenericPerk perk)
    {
        base.CopyFrom(perk);
        MoneyOverDistancePerk otherPerk = perk as MoneyOverDistancePerk;
        if (otherPerk != null)
        {
            moneyGranted = otherPerk.moneyGranted;
            currentMoneyGranted = otherPerk.currentMoneyGranted;
            distanceBetweenIncomes = otherPerk.distanceBetweenIncomes;
            accumulatedDistance = otherPerk.accumulatedDistance;
        }
    }

    protected override void InternalApplyToPlayer(PlayerActionManager player_, int level)
    {
        currentMoneyGranted = moneyGranted * level;
        accumulatedDistance = 0;
        player = player_;
        // Zeroing the local position puts the object on its parent's origin, so the distance
        // measured in Update follows that parent.
        transform.localPosition = Vector3.zero;
    }

    void Update()
    {
        Vector3 position = transform.position;
        Vector3 difference = position - lastPosition;
        if (!verticalToo)
            difference.y = 0;
        accumulatedDistance += difference.magnitude;
        UpdateMoney(accumulatedDistance);
        lastPosition = position;
    }

    protected void UpdateMoney(float distanceCovered)
    {
        if (distanceCovered >= distanceBetweenIncomes)
        {
            accumulatedDistance -= distanceBetweenIncomes;
            if (player != null)
            {
                if (addExperienceToo)
                {
                    player.money += currentMoneyGranted; ;
                }
                else
                {
                    player.SetMoneyDirectly(player.money + currentMoneyGranted, true, true);
                }
            }
            // Recursing once per full step means a frame that brings the total to 120 with a step
            // of 50 pays twice and keeps 20 for later.
            UpdateMoney(accumulatedDistance);
        }
    }
}

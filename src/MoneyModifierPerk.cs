using UnityEngine;

/// <summary>
/// Changes the way a player benefits from a money item. Coins, for the default case, will have a higher value
/// if this perk is acquired. The difference will be determined by the department of improvement the player
/// has chosen to develope.
/// </summary>
public class MoneyModifierPerk : GenericPerk
{
    protected float rest = 0;
    protected PlayerActionManager player;
    public float modifier = 2.0f;
    protected float currentModifier = 2;

    void OnDestroy()
    {
        // Unsubscribes from the static event so a destroyed perk no longer receives coin pickups.
        MoneyItem.coinListeners -= OnCoinPicked;
    }

    public override string GetFormattedDescription(int level)
    {
        // Each level above 1 adds 1 to the multiplier; with 2.0, level 3 shows "x4.0".
        float formattedModifier = modifier + (level - 1);
		return string.Format(localizedDescription, FormatStringForUI(string.Format("x{0:0.0}", formattedModifier), (formattedModifier > 1)));
    }

    protected override void CopyFrom(GenericPerk perk)
    {
        base.CopyFrom(perk);
        MoneyModifierPerk otherPerk = perk as MoneyModifierPerk;
        if (otherPerk != null)
        {
            modifier = otherPerk.modifier;
            currentModifier = otherPerk.currentModifier;
            rest = otherPerk.rest;
        }
    }

    protected override void InternalApplyToPlayer(PlayerActionManager player_, int level)
    {
        player = player_;
        if (player == null)
        {
            return;
        }
        currentModifier = modifier + level - 1;
        // Removing before adding keeps a single subscription when applied again.
        MoneyItem.coinListeners -= OnCoinPicked;
        MoneyItem.coinListeners += OnCoinPicked;
    }

    private void OnCoinPicked(MoneyItem moneyItem, PlayerActionManager player_)
    {
        if (player != player_)
            return;

        // Fractions left over are carried to later coins; with x2.5, a 1-coin item gives 2 and
        // keeps 0.5, and the next gives 3.
        float givenAmount = (moneyItem.givenAmount * currentModifier) + rest;
        int integral = Mathf.FloorToInt(givenAmount);
        rest = givenAmount - integral;
        // The item's value is changed in place before it is credited to the player.
        moneyItem.givenAmount = integral;
    }
}

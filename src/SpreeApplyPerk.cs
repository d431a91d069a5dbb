/*
 * Keeps a list of perks on a killing spree's player while the spree is active. enabledListeners
 * applies each perk at the level PerksManager holds for that player, and disabledListeners applies
 * level 0.
 */
using UnityEngine;

public class SpreeApplyPerk : MonoBehaviour
{
    [SerializeField]
    protected PlayerKillingSpree spree;

    [SerializeField]
    protected GenericPerk[] perks = new GenericPerk[0];

    private void Start()
    {
        if (spree == null)
        {
            return;
        }

        spree.enabledListeners += OnSpreeEnabled;
        spree.disabledListeners += OnSpreeDisabled;
    }

    private void OnDestroy()
    {
        if (spree == null)
        {
            return;
        }

        // Applies level 0 before detaching so perks do not stay on if this is destroyed mid-spree,
        // and it does so even when no spree is active.
        OnSpreeDisabled(spree, spree.player);

        spree.enabledListeners -= OnSpreeEnabled;
        spree.disabledListeners -= OnSpreeDisabled;
    }

    protected void OnSpreeEnabled(PlayerKillingSpree spree, PlayerActionManager player)
    {
        for (int i = 0; i < perks.Length; ++i)
        {
            GenericPerk perk = perks[i];
            if (perk == null)
            {
                continue;
            }

            // The level is looked up by perk ID and player ID on every activation.
            perk.Apply(player, player.teamID, PerksManager.instance.PerkLevelForPlayer(perk.ID, player.playerID));
        }
    }

    protected void OnSpreeDisabled(PlayerKillingSpree spree, PlayerActionManager player)
    {
        for (int i = 0; i < perks.Length; ++i)
        {
            GenericPerk perk = perks[i];
            if (perk == null || player == null)
            {
                continue;
            }

            // Level 0 takes back what OnSpreeEnabled applied.
            perk.Apply(player, player.teamID, 0);
        }
    }
}

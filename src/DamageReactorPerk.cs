/*
 * Keeps as many DamageReactor instances on the player's Damageable as the perk level. Reactors are
 * spawned from a prefab as children of the damageable and stacked, so the newest is removed first.
 * Reapplying at a lower level detaches the surplus, and at a higher level adds the missing ones.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GARNOVO;

public class DamageReactorPerk : GenericPerk
{
    #region Varaibles
    [Tooltip("This will be instantiated as a child of the player, attached to it")]
    [SerializeField]
    protected DamageReactor reactorPrefab;

    protected Damageable playerDamageable;
    protected Stack<DamageReactor> addedReactors = new Stack<DamageReactor>();
    #endregion

    #region GenericPerk
    public override string GetFormattedDescription(int level)
    {
        return localizedDescription;
    }

    protected override void CopyFrom(GenericPerk perk)
    {
        base.CopyFrom(perk);
        DamageReactorPerk sPerk = perk as DamageReactorPerk;
        if (sPerk != null)
        {
            this.reactorPrefab = sPerk.reactorPrefab;
        }
    }

    protected override void InternalApplyToPlayer(PlayerActionManager player, int level)
    {
        playerDamageable = player.damageable;
        //Special case -> We first remove as many as it gets
        while (level < addedReactors.Count && addedReactors.Count > 0)
        {
            // Example: with 3 reactors and level 1, two are popped and detached; entries that
            // compare equal to null are dropped without detaching.
            DamageReactor reactor = addedReactors.Pop();
            if (reactor != null)
            {
                reactor.DetachReactor();
            }
        }
        //now we add the number it should have
        while (level > addedReactors.Count)
        {
            // With 1 reactor and level 4 this runs three times; each new reactor is attached
            // before it is pushed.
            DamageReactor reactor = GameObjectUtils.Instantiate<DamageReactor>(reactorPrefab.gameObject, false, playerDamageable.transform);
            reactor.AttachReactorToDamageable(playerDamageable);

            addedReactors.Push(reactor);
        }
    }
    #endregion
}

/*
 * Picks a uniformly random living member of the opposing army, or null when that army is missing
 * or empty. SelectChangeToNewTarget always accepts the new target.
 */
using System;
using System.Collections.Generic;
using GARNOVO;

using UnityEngine;

public class TargetSelector : MonoBehaviour
{
    public virtual Damageable SelectTarget(TeamID teamID)
    {
        Army oposingArmy = Army.GetOpposingArmy(teamID);
        if(oposingArmy == null)
        {
            return null;
        }

        List<Damageable> damageables = oposingArmy.damageablesAliveList;
        if (damageables.Count == 0)
        {
            return null;
        }

        return damageables[UnityEngine.Random.Range(0, damageables.Count)];
    }

    public virtual Transform SelectChangeToNewTarget(Transform newTarget, Transform previousTarget)
    {
        return newTarget;
    }
}

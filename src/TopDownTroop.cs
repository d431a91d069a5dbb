using UnityEngine;

/// <summary>
/// Base of the city's top-down enemies. A troop spawned by a hive remembers it, and goes for
/// whoever attacks that hive.
/// </summary>
public class TopDownTroop : Troop
{
    /// <summary>
    /// The hive that spawned this troop, if any.
    /// </summary>
    [HideInInspector]
    public EnemyHive hive;

    /// <summary>
    /// Makes the attacker the troop's movement target and sends the troop after it. A dead troop,
    /// or one busy attacking or going to its start position, ignores the call.
    /// </summary>
    public virtual void SetAttackTarget(Transform target)
    {
        if (target == null || isFinished)
        {
            return;
        }

        switch (troopState)
        {
            case TroopState.Attacking:
            case TroopState.WaitingEndOfAttack:
            case TroopState.GoingToStartPosition:
                return;
        }

        movementTarget = target;
        troopState = TroopState.Chasing;
        ContinueMoving(false);
    }
}

/*
 * A troop that homes on a randomly chosen player and picks another player whenever its target
 * dies. The currentTarget setter moves the death subscription from the old target to the new one
 * and points movementTarget at it. OnDestroy clears the target to drop that subscription.
 * Initialize picks the first target, and UpdateCustom runs Moving for idle, moving and chasing
 * states and Attacking for the attack state.
 */
using System;
using GARNOVO;
using UnityEngine;

public class SkullHead : Troop
{
    protected Damageable mCurrentTarget;
    public Damageable currentTarget 
    {
        get
        {
            return mCurrentTarget;
        }
        set
        {
            // Unsubscribing before replacing keeps at most one OnTargetDead subscription. Setting
            // null leaves movementTarget unchanged.
            if(mCurrentTarget != null)
            {
                mCurrentTarget.listeners -= OnTargetDead;
            }

            mCurrentTarget = value;
            if(mCurrentTarget != null)
            {
                mCurrentTarget.listeners += OnTargetDead;
                movementTarget = mCurrentTarget.transform;
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        currentTarget = null;
    }

    public override void Initialize()
    {
        if(isInitialized)
        {
            return;
        }

        base.Initialize();
        SelectRandomTarget();
    }

    public override void UpdateCustom(float deltaTime, float timeScale)
    {
        base.UpdateCustom(deltaTime, timeScale);

        switch(troopState)
        {
            case (int)TroopState.Idle:
            case (int)TroopState.Moving:
            case (int)TroopState.Chasing:
                Moving();
                break;
            case (int)TroopState.Attacking:
                Attacking();
                break;
        }
    }

    protected void Moving()
    {
        if(changedState || agent.isStopped)
        {
            agent.Play();
        }

        if(movementTarget == null)
        {
            // With no movement target, it attacks whatever the weapon detects, or otherwise heads
            // for a random enemy.
            if(weapon.HasTargetsAvailable(false))
            {
                SetupAttack(weapon.rangeDetector.targets, weapon.rangeDetector.targetsDetected);
            }
            else
            {
                GoToRandomTargetEnemy();
            }
            return;
        }
    }

    protected override void GoingToStartPosition()
    {
        if(changedState)
        {
            transform.position = targetStartPosition;
            EnableAll();
            troopState = (int)TroopState.Idle;
            return;
        }
    }

    protected virtual void Attacking()
    {
        if(movementTarget == null)
        {
            if(weapon.HasTargetsAvailable(false))
            {
                // With no movement target but targets in range, it re-enters Attacking with
                // timeInState reset to zero.
                troopState = (int)TroopState.Attacking;
                timeInState = 0;
            }
            else
            {
                troopState = (int)TroopState.Moving;
            }
            return;
        }

        weapon.Attack();
    }

    public void SelectRandomTarget()
    {
        PlayerActionManager[] players = PlayerActionManager.GetPlayers();
        // With no players, the current target is left as it was.
        if(players.Length > 0)
        {
            currentTarget = players[UnityEngine.Random.Range(0, players.Length)].GetComponentInChildren<Damageable>();
        }
    }

    protected void OnTargetDead(Damageable damageable_)
    {
        SelectRandomTarget();
    }
}

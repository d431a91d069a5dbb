/*
 * A crawling troop that drops lime at intervals while moving or attacking. Whenever timeInState
 * passes distanceBetweenLime, CreateLime fires limeWeapon and the timer resets, so the spacing is
 * measured in time. StopMoving and ContinueMoving also switch the WallCrawler off and on. Enemy
 * reports reach the base class only when attackEnemies is set.
 */
using GARNOVO;
using UnityEngine;

public class Slug : Troop
{
    public float distanceBetweenLime = 0.5f;
    public bool attackEnemies = false;
    public Weapon limeWeapon;
    [Tooltip("Responsible for moving it around")]
    [SerializeField] protected WallCrawler crawler;

    public override void UpdateCustom(float deltaTime, float timeScale)
    {
        base.UpdateCustom(deltaTime, timeScale);

        switch (troopState)
        {
            case (int)TroopState.Idle:
            case (int)TroopState.Moving:
            case (int)TroopState.Chasing:
                LeaveLime();
                break;
            case (int)TroopState.Attacking:
                Attacking();
                break;
        }
    }

    protected void LeaveLime()
    {
        if (timeInState > distanceBetweenLime)
        {
            CreateLime();
            timeInState = 0;
        }
    }

    protected void Attacking()
    {
        // During cleanup the weapon makes its final attack, and no lime is dropped.
        if(shouldCleanUp)
        {
            if(weapon != null)
            {
                weapon.PerformLastAttack();
            }
            return;
        }

        LeaveLime();

        // The continuous attack starts once, on entering the state, after lastStateCall is pointed
        // here.
        if (changedState)
        {
            if (weapon != null)
            {
                lastStateCall = Attacking;
                weapon.AttackContinuous();
            }
        }
    }

    public override void StopMoving(bool changeState)
    {
        base.StopMoving(changeState);

        if(crawler != null)
        {
            crawler.enabled = false;
        }
    }

    public override void ContinueMoving(bool changeState = false)
    {
        if(isFinished)
        {
            return;
        }

        base.ContinueMoving(changeState);
        
        if (crawler != null)
        {
            crawler.enabled = true;
        }
    }

    protected void CreateLime()
    {
        if (limeWeapon != null)
        {
            // The team ID is copied from army on every drop.
            limeWeapon.teamID = army.teamID;
            limeWeapon.Attack();
        }
    }

    public override void OnWeaponEnemiesAvailable(Weapon weapon, Damageable[] targets, int numberOfTargets)
    {
        if(!attackEnemies)
        {
            return;
        }

        base.OnWeaponEnemiesAvailable(weapon, targets, numberOfTargets);
    }
}

using UnityEngine;
using System.Collections.Generic;
using GARNOVO;
using GARNOVO.FMODExtensions;
using System;
using System.Linq;

/// <summary>
/// Logic for the benefit ServoSmasha
/// </summary>
public class ServoSmasha : Servo 
{
    /// <summary>
    /// The weapon triggerer that has the weapon this servo uses when upgrading
    /// </summary>
    [SerializeField]
    protected WeaponAttackTriggerer weaponTriggerer;

	/// <summary>
	/// A point in the scene as something to attach to. This would be the point that would do the attack
	/// </summary>
	[Tooltip("This is the point where the smasha starts its attack")]
    [SerializeField]
    protected Transform anchorGear;

	/// <summary>
	/// Weapon currently being used in the service
	/// </summary>
    protected Weapon mWeapon;

	/// <summary>
	/// positions used to update the anchor position so it follows the owner
	/// </summary>
    protected Vector3 lockPosition, lockPositionOffset;

	/// <summary>
	/// position used when the service is starting to descend. Later need to restore it to calm it down till the next time
	/// </summary>
    protected Vector3 restorePosition;

	/// <summary>
	/// position used when the service is attacking
	/// </summary>
    protected Vector3 targetPosition;

	/// <summary>
	/// Enemy the service is being sent to
	/// </summary>
    protected Damageable targetEnemy;

	/// <summary>
	/// Internal brain to handle all the service states
	/// </summary>
    protected FSM fsm;

	/// <summary>
	/// State while flying
	/// </summary>
    protected const int State_Flying = 0;

	/// <summary>
	/// State while flying to the position it should strike from
	/// </summary>
    protected const int State_FlyingToEnemy = 1;

	/// <summary>
	/// State while falling down into the enemy it selected
	/// </summary>
    protected const int State_Falling = 2;

	/// <summary>
	/// State while waiting after hitting down the ground
	/// </summary>
    protected const int State_WaitingDown = 3;

	/// <summary>
	/// State while rising back up again
	/// </summary>
    protected const int State_Rising = 4;

	/// <summary>
	/// State while waiting after hitting down again
	/// </summary>
    protected const int State_WaitingReload = 5;

	/// <summary>
	/// Distances of the player that so the enemies are valid targets
	/// </summary>
	[Tooltip("Distance to the enemies so they are valid targets")]
    [SerializeField]
    protected float distanceThreshold = 15f;

	/// <summary>
	/// How fast the smash will rotate towards the target
	/// </summary>
    [SerializeField]
    protected float rotationSpeed = 10f;

	/// <summary>
	/// When the smash will started rotating when it approaches to target
	/// </summary>
    [SerializeField]
    protected float distanceToStartRotating = 2;
    
	/// <summary>
	/// How long it waits when the smash falls firmly in a target
	/// </summary>
	[Tooltip("After it lands a hit, seconds staying firmly")]
    [SerializeField]
    protected float secondsAfterHit = 1f;

	/// <summary>
	/// Distance it would stay from the enemy. This will make the pointy area this has remain further from the enemy
	/// </summary>
	[Tooltip("Height from the enemy selected to perform the attack")]
    [SerializeField]
    protected float heightToAnchorFromTarget = 2f;

	/// <summary>
	/// Seeking movement speed
	/// </summary>
    [SerializeField]
    protected float seekingSpeed = 12f;

	/// <summary>
	/// Speed the smash falls while attacking
	/// </summary>
    [SerializeField]
    protected float fallingSpeed = 15f;

	/// <summary>
	/// Speed it rises back again when it has finished attacking
	/// </summary>
    [SerializeField]
    protected float risingSpeed = 12f;

	/// <summary>
	/// How intense the back rotation should be
	/// </summary>
    [SerializeField]
    protected float shakingIntensity = 2f;

	/// <summary>
	/// Applied per level in UpdateWeaponForLevel. A negative levelDifference subtracts them
	/// instead.
	/// </summary>
	[Header("Upgrading")]
    [SerializeField]
    protected float damageIncrementPerLevel = 1f;
    
    [SerializeField]
    protected float reloadSpeedReductionPerLevel = 0.2f;

    public Weapon weapon
    {
        get
        {
            return mWeapon;
        }
        protected set
        {
            if(mWeapon == value)
            {
                return;
            }
            mWeapon = value;
        }
    }

	/// <summary>
	/// Inits the service
	/// </summary>
    void Start()
    {
        agent.Play();

        weapon = weaponTriggerer.weapon;

        if(anchorGear != null)
        {
            // The anchor's offset is stored in this object's local space, and then the anchor is
            // unparented. From here on it is placed in world space each update: it follows the
            // offset while flying and holds still at lockPosition while falling and rising.
            lockPositionOffset = transform.InverseTransformPoint(anchorGear.position);
            anchorGear.parent = null;
        }

        // Each handler receives (changedState, timeInState, deltaTime). The service starts in
        // State_Flying.
        fsm = new FSM();
        fsm.AddState(State_Flying, Flying);
        fsm.AddState(State_FlyingToEnemy, FlyingToSmashingPosition);
        fsm.AddState(State_Falling, Falling, true);
        fsm.AddState(State_WaitingDown, WaitingDown);
        fsm.AddState(State_Rising, Rising, true);
        fsm.AddState(State_WaitingReload, WaitingReload);
        fsm.Setup(State_Flying);
    }

    void OnDestroy()
    {
        weapon = null;

        if (player != null)
        {
            player.RemoveAuxiliarTriggerer(weaponTriggerer);
        }
    }

    void Update()
    {
        // Driven by InGameTime, so in-game time scaling also scales every state timer.
        fsm.Update(InGameTime.deltaTime);
    }

    protected void Flying(bool changedState, float timeInState, float deltaTime)
    {
        if (changedState)
        {
            transform.rotation = Quaternion.identity;
            agent.Play();
        }

        seek.targetPos = DefaultPositionAroundPlayer(player, offsetFromPlayer);

        if (anchorGear != null)
        {
            anchorGear.position = transform.TransformPoint(lockPositionOffset);
        }

        // A ready weapon sends it hunting. If no enemy is found there, it returns to Flying on the
        // next update.
        if (weapon.isReady)
        {
            fsm.TransitionTo(State_FlyingToEnemy);
        }

        // Keeps the agent's movement in step with the in-game time scale.
        agent.timeScale = InGameTime.timeScale;
    }

    protected void FlyingToSmashingPosition(bool changedState, float timeInState, float deltaTime)
    {
        if (changedState)
        {
            // The entry update only picks a target and sets the speed. Distance checks start on
            // the following update.
            targetEnemy = SelectEnemy();
            agent.Play();
            agent.maxSpeed = seekingSpeed;
            return;
        }

        if (targetEnemy == null || targetEnemy.isDead)
        {
            targetEnemy = SelectEnemy();
        }

        if (anchorGear != null)
        {
            anchorGear.position = transform.TransformPoint(lockPositionOffset);
        }

        if (targetEnemy == null)
        {
            fsm.TransitionTo(State_Flying);
        }
        else
        {
            seek.targetPos = PositionAboveEnemy(targetEnemy.transform, heightToAnchorFromTarget);

            float distance = seek.DistanceToTarget(transform.position);

            // Inside seek.radius it starts the dive. Between seek.radius and
            // distanceToStartRotating it only turns toward the target, so rotation begins during
            // the approach.
            if (distance < seek.radius)
            {
                fsm.TransitionTo(State_Falling);
            }
            else if(distance < distanceToStartRotating)
            {
                OrientateToTarget(targetEnemy.transform);
            }
        }

        agent.timeScale = InGameTime.timeScale;
    }

    protected void Falling(bool changedState, float timeInState, float deltaTime)
    {
        // A negative timeInState only pins the anchor to lockPosition and skips all movement.
        if (timeInState < 0f)
        {
            if (anchorGear != null)
            {
                anchorGear.transform.position = lockPosition;
            }

            return;
        }

        if (changedState)
        {
            // The target can be gone on entry. Without one there is nothing to dive at, so it goes
            // back to Flying.
            if (targetEnemy == null)
            {
                fsm.TransitionTo(State_Flying);
                return;
            }

            // Snapshot taken before the dive. lockPosition keeps the anchor still through the fall
            // and rise, and restorePosition is where Rising returns to.
            lockPosition = transform.TransformPoint(lockPositionOffset);
            restorePosition = transform.position;

            // The enemy position is taken once on entry and is not tracked during the fall.
            targetPosition = targetEnemy.transform.position;

            // Non-smooth turn, so it faces the target fully before moving.
            OrientateToTarget(targetEnemy.transform, false);
            agent.Stop();
        }

        Vector3 currentPos = transform.position;
        // MoveTowards never overshoots. For example, fallingSpeed 15 at 60 fps moves 0.25 units
        // per frame.
        currentPos = Vector3.MoveTowards(currentPos, targetPosition, fallingSpeed * InGameTime.deltaTime);
        transform.position = currentPos;

        if (anchorGear != null)
        {
            anchorGear.transform.position = lockPosition;
        }

        // A squared distance under 0.01 means within 0.1 units. It snaps exactly onto the target,
        // attacks once, then waits.
        if (Vector3.SqrMagnitude(currentPos - targetPosition) < 0.01f)
        {
            if(shakingIntensity > 0f)
            {
                Shake.ScreenLandingShake(transform.up, shakingIntensity);
            }

            transform.position = targetPosition;
            weapon.Attack();

            fsm.TransitionTo(State_WaitingDown);
        }
    }

    private void WaitingDown(bool changedState, float timeInState, float deltaTime)
    {
        if (changedState)
        {
            agent.Stop();
        }

        // After secondsAfterHit seconds in this state it starts rising.
        if (timeInState > secondsAfterHit)
        {
            fsm.TransitionTo(State_Rising);
        }
    }

    private void Rising(bool changedState, float timeInState, float deltaTime)
    {
        if (timeInState < 0f)
        {
            if (anchorGear != null)
            {
                anchorGear.transform.position = lockPosition;
            }

            return;
        }

        if (changedState)
        {
            // Rises back to the position saved when the dive began.
            targetPosition = restorePosition;

            agent.Stop();
        }

        Vector3 currentPos = transform.position;
        currentPos = Vector3.MoveTowards(currentPos, targetPosition, risingSpeed * InGameTime.deltaTime);
        transform.position = currentPos;

        if (anchorGear != null)
        {
            anchorGear.transform.position = lockPosition;
        }

        if (Vector3.SqrMagnitude(currentPos - targetPosition) < 0.01f)
        {
            transform.position = targetPosition;

            fsm.TransitionTo(State_WaitingReload);
        }
    }

    private void WaitingReload(bool changedState, float timeInState, float deltaTime)
    {
        if(changedState)
        {
            // Re-snaps both this object and the anchor, so the next dive starts from the exact
            // saved positions.
            transform.position = restorePosition;

            if (anchorGear != null)
            {
                anchorGear.transform.position = lockPosition;
            }

            agent.Stop();
        }

        if(targetEnemy != null)
        {
            OrientateToTarget(targetEnemy.transform);
        }

        // With the clip empty it goes back to following the player. While rounds remain and the
        // weapon is ready, it dives again from here without flying back.
        if(!weapon.isClipLoaded)
        {
            fsm.TransitionTo(State_Flying);
            return;
        }
        else if(weapon.isReady)
        {
            fsm.TransitionTo(State_Falling);
        }
        
    }

    /// <summary>
    /// Picks an alive enemy of the opposing army within distanceThreshold of this object. At most
    /// three consecutive entries are checked, starting from a random index and wrapping to 0.
    /// Returns null if none of them pass.
    /// </summary>
    protected Damageable SelectEnemy()
    {
        Army army = Army.GetOpposingArmy(player.army);

        if (army == null)
        {
            return null;
        }

        int tries = 3;
        List<Damageable> aliveEnemies = army.damageablesAliveList;

        if (aliveEnemies == null || aliveEnemies.Count == 0)
        {
            return null;
        }

        int index = UnityEngine.Random.Range(0, aliveEnemies.Count);

        while (tries > 0 && aliveEnemies.Count > 0)
        {
            if (index >= aliveEnemies.Count)
            {
                index = 0;
            }

            Damageable d = aliveEnemies[index];

            if (d != null && Vector3.Distance(transform.position, d.transform.position) < distanceThreshold)
            {
                return d;
            }

            tries--;
            index++;
        }

        return null;
    }

    protected Vector3 PositionAboveEnemy(Transform enemy, float offset)
    {
        Vector3 upVector = enemy.up;
        upVector.z = transform.position.z;

        return enemy.position + upVector * offset;
    }

    protected void OrientateToTarget(Transform transformToLookAt, bool smoothTurn = true)
    {
        // Points from the target to this object, flattened to the XY plane. It becomes the up axis
        // of the final rotation, so transform.up faces away from the target.
        Vector3 directionVector = transform.position - transformToLookAt.position;
        directionVector.z = 0f;

        Quaternion lookRotation = Quaternion.LookRotation(Vector3.forward, directionVector.normalized);

        // Forward is taken from the cross with -right. When the direction is parallel to right the
        // cross is zero, so -up is used instead, flipped by side to keep the turn direction
        // consistent.
        Vector3 cross = Vector3.Cross(directionVector, -transform.right);
        if (cross == Vector3.zero)
        {
            cross = Vector3.Cross(directionVector, -transform.up);

            if (Vector3.Dot(directionVector, transform.right) > 0)
            {
                cross = -cross;
            }
        }

        lookRotation = Quaternion.LookRotation(cross, directionVector);

        // A smooth turn is capped at rotationSpeed degrees per second. Otherwise the full angle is
        // allowed, so it snaps in one call.
        float maxRangeForRotation = InGameTime.deltaTime * rotationSpeed;
        if (!smoothTurn)
        {
            maxRangeForRotation = Quaternion.Angle(transform.rotation, lookRotation);
        }
        transform.rotation = Quaternion.RotateTowards(transform.rotation, lookRotation, maxRangeForRotation);
    }

    protected override void InternalApplyToPlayer(PlayerActionManager player)
    {
        AddAuxiliarWeaponToPlayer(weaponTriggerer, player, true, true);

        weapon = weaponTriggerer.weapon;
    }

    protected override void InternalUpgradeForPlayer(PlayerActionManager player, int newLevel, int levelDifference)
    {
        UpdateWeaponForLevel(weaponTriggerer.weapon, levelDifference);
    }

    protected void UpdateWeaponForLevel(Weapon weapon, int levelDifference)
    {
        if (weapon == null || levelDifference == 0)
        {
            return;
        }

        // Rounded once for the whole difference. For example, 1.0 per level over 3 levels adds 3
        // to every damage, while 0.4 over 1 level rounds to 0.
        int damageExtraAmount = Mathf.RoundToInt(damageIncrementPerLevel * levelDifference);

        for (int i = 0; i < weapon.damages.Length; i++)
        {
            Damage damage = weapon.damages[i];
            damage.amount += damageExtraAmount;
        }

        WeaponClipLoader clipLoader = weapon.clipLoader;

        if (clipLoader == null)
        {
            return;
        }

        // For example, a difference of 2 at 0.2 per level takes 0.4 seconds off batchReloadTime.
        // The result is not clamped here.
        clipLoader.batchReloadTime -= levelDifference * reloadSpeedReductionPerLevel;
    }
}

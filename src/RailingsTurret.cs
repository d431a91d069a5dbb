/*
 * A Troop whose movement comes from a RailingsFollower that the troop's state machine switches on
 * and off, alternating timed moving and idle phases. Moving and Attacking share one handler, which
 * enables the follower for secondsMoving and then switches to Idle. Idle disables the follower for
 * secondsIdle and switches back to Attacking. The animator's moving flag follows these states,
 * Initialize sets the weapon to continuous attack, and SetRailings moves the follower to new
 * railings starting from their first point.
 */
using UnityEngine;

// A troop that uses a RailingsFollower component
public class RailingsTurret : Troop
{
    [Tooltip("Used to move the turret along the railings")]
    [SerializeField]
    protected RailingsFollower railingsFollower;

    [SerializeField]
    protected float secondsMoving;
    [SerializeField]
    protected float secondsIdle;

    // Methods
    public override void Initialize()
    {
        base.Initialize();

        // Make sure of that
        if (weapon != null)
        {
            weapon.AttackContinuous();
        }
    }

    /// <summary>
    /// Adds the moving flag on top of the base animator update; other troop states leave the flag
    /// unchanged.
    /// </summary>
    protected override void UpdateAnimator(bool changedState_ = false)
    {
        base.UpdateAnimator(changedState_);

        switch (troopState)
        {
            case TroopState.Idle:
                animator.SetBool(HashedParameters.B_MOVING, false);
                break;
            case TroopState.Moving:
            case TroopState.Attacking:
                animator.SetBool(HashedParameters.B_MOVING, true);
                break;
        }
    }

    /// <summary>
    /// Runs the base update first, then the handler for the current state.
    /// </summary>
    public override void UpdateCustom(float deltaTime, float timeScale)
    {
        base.UpdateCustom(deltaTime, timeScale);

        switch (troopState)
        {
            case TroopState.Idle:
                Idle();
                break;
            case TroopState.Attacking:
            case TroopState.Moving:
                Moving();
                break;
        }
    }

    // Attack state
    protected void Moving()
    {
        // Only do this, in Atacking state
        if (shouldCleanUp)
        {
            // During cleanup the follower is stopped and the timed switching is skipped.
            if (railingsFollower != null)
            {
                railingsFollower.enabled = false;
            }
            return;
        }

        // First time
        if (changedState)
        {
            lastStateCall = Moving;

            if (railingsFollower != null)
            {
                railingsFollower.enabled = true;
            }
            // Sets the length of the moving phase, which timeInState is compared against below.
            targetStateTime = secondsMoving;
        }

        // Finish attacking
        if (targetStateTime < timeInState)
        {
            // Switches on the first frame when timeInState passes targetStateTime; e.g. with
            // secondsMoving 3, the phase ends just after 3 s.
            troopState = TroopState.Idle;
        }
    }

    /// <summary>
    /// Waits secondsIdle, then goes back to Attacking which resumes movement. The follower is
    /// disabled here and enabled again when moving starts.
    /// </summary>
    protected void Idle()
    {
        // First time
        if (changedState)
        {
            if (railingsFollower != null)
            {
                railingsFollower.enabled = false;
            }
            targetStateTime = secondsIdle;
        }

        // Finish attacking
        if (targetStateTime < timeInState)
        {
            troopState = TroopState.Attacking;
        }
    }

    // Other
    public void SetRailings(Railings railings_)
    {
        // A null argument is ignored, and the current railings are kept.
        if (railings_ == null) return;

        if (railingsFollower != null)
        {
            railingsFollower.railings = railings_;
            // Snaps the follower to the new first point and re-enables it, even if the troop is
            // idle.
            railingsFollower.MoveToStart();
        }
    }
}

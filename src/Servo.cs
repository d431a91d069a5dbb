using UnityEngine;

/**
 * Base class. A piece of art that can support the player and help him with
 * different actions.
 */
public abstract class Servo : MonoBehaviour {

    #region  Inspector attributes.
    [SerializeField]
    protected Animator animator;

    [Tooltip("Used to move the victim around")]
    [SerializeField]
    protected SteeringAgent agent;

    [Tooltip("Used to make the agent move to a specific position")]
    [SerializeField]
    protected SteeringSeek seek;

    #endregion

    #region To implement in subclasses

    protected abstract void InternalApplyToPlayer(PlayerActionManager player);
    protected abstract void InternalUpgradeForPlayer(PlayerActionManager player, int newLevel, int levelDifference);

    #endregion

    /**
     * Support for the player
     */
    protected PlayerActionManager mPlayer;
    public virtual PlayerActionManager player {
        get { return mPlayer; }
        protected set {
            if (mPlayer == value) { return; }
            mPlayer = value;
        }
    }

    /**
     * Current level. 0 means it is not active.
     */
    public int level { get; protected set; }

    /**
     * Should be valid positive (>= 0), otherwise not doing anything
     */
    public void ApplyToPlayer(PlayerActionManager player_, int newLevel) {
        // Negative levels and a missing player are ignored, so the servo keeps its current player
        // and level.
        if (player_ == null || newLevel < 0) { return; }

        player = player_;
        // Detaching from any parent lets the servo move in world space independently of the object
        // it was spawned under.
        transform.parent = null;
        transform.position = DefaultPositionAroundPlayer(player, offsetFromPlayer);

        // Setup runs only on the first activation from level 0; later calls only upgrade. Applying
        // level 0 never runs setup and simply stores 0.
        if (level == 0 && newLevel > 0) {
            InternalApplyToPlayer(player);
            // Level is set to 1 before upgrading so the difference counts only levels above the
            // first. Going from 0 to 3 sets up the servo, then upgrades by 2.
            level = 1;
        }

        if (newLevel > 1 || newLevel < level) {
            // The difference can be negative when the new level is lower, and subclasses then
            // subtract their per-level bonuses.
            InternalUpgradeForPlayer(player, newLevel, Mathf.Max(newLevel, 1) - level);
        }

        level = newLevel;
    }

    #region Other attributes

    [Header("Movement")]
    [Tooltip("Separation from the player. Negative X means \"behind\" it")]
    [SerializeField]
    protected Vector3 offsetFromPlayer = new Vector3(1f,1f,0f);

    #endregion

    #region Convenience methods for subclasses

    protected void SetUpFollow(Transform transformToFollow, Vector3 position) {
        if (seek != null) {
            seek.target = transformToFollow;
            seek.targetPos = position;
        }

        SetUpMove(false);
    }

    protected void SetUpMove(bool stopInstead = false) {
        if (agent != null) {
            if (stopInstead) { agent.Stop(); }
            else { agent.Play(); }
        }

        if (animator != null) {
            animator.SetBool(HashedParameters.B_MOVING, !stopInstead);
        }
    }

    /**
     * Calculate the default position of a servo relative to a player, given
     * an offset. It will be the player transformed from local space to global
     * space.
     */
    protected Vector3 DefaultPositionAroundPlayer(PlayerActionManager player, 
                                                  Vector3 offsetFromPlayer) {
        // The offset is in the player's local space, so it turns with the player. With the default
        // (1,1,0), the servo sits one unit along the player's local X and one unit up.
        return player.transform.TransformPoint(offsetFromPlayer);
    }

    /**
     * Adds the assigned triggerer as another weapon for the player. The normal
     * WeaponAttackTriggererWithInput will not work for keyboard if the player
     * is not present, but setting preserveKeyToWatch to true keeps the value.
     */
    protected void AddAuxiliarWeaponToPlayer(WeaponAttackTriggerer weaponTriggerer,
                                   PlayerActionManager player,
                                   bool parentToPrevious = true,
                                   bool preserveKeyToWatch = true) {

       // Assigning the triggerer to the player may reparent it and overwrite its key, so the
       // previous values are captured first and restored afterwards.
       ActionKey previousKeyToWatch = ActionKey.None;
       WeaponAttackTriggererWithInput weaponWithInput = weaponTriggerer as WeaponAttackTriggererWithInput;
       
       if (weaponWithInput != null) {
           previousKeyToWatch = weaponWithInput.keyToWatch;
       }

       Transform previousParent = weaponTriggerer.transform.parent;
       Vector3 previousPos = weaponTriggerer.transform.position;

       player.AssignWeaponTriggerer(weaponTriggerer, WeaponItemOnSale.WeaponRole.Auxiliar);

       if (parentToPrevious) { 
           weaponTriggerer.transform.parent = previousParent;
           weaponTriggerer.transform.position = previousPos;
       }

       if (preserveKeyToWatch && weaponWithInput != null) {
           weaponWithInput.keyToWatch = previousKeyToWatch;
       }
    }

    protected void RemoveAuxiliarWeaponFromPlayer(WeaponAttackTriggerer weaponTriggerer,
                                                  PlayerActionManager player) {
        
        // A servo that was never applied has no player, and removal is then a no-op.
        if (player == null) { return; }

        player.RemoveAuxiliarTriggerer(weaponTriggerer);
    }

    #endregion
}

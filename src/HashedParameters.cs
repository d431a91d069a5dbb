/*
 * Turns Animator parameter names into integer ids once, with Animator.StringToHash, and keeps them
 * in static fields so animation code can pass ints to Animator calls instead of strings. The
 * fields are static readonly rather than const because a method call cannot be a compile-time
 * constant; the type's static initialisation fills them before first use.
 */
using UnityEngine;

public class HashedParameters
{
    //TRIGGERS
    public static readonly int TR_GENERIC    = Animator.StringToHash("TR_Generic");
    public static readonly int TR_RESET      = Animator.StringToHash("TR_Reset");
    public static readonly int TR_SHOW       = Animator.StringToHash("TR_Show");
    public static readonly int TR_HIDE       = Animator.StringToHash("TR_Hide");

    public static readonly int B_OPEN        = Animator.StringToHash("B_Open");
    /// <summary>
    /// This field is named TR_BRAKE but hashes "T_Brake", so the controller parameter must be
    /// called T_Brake for it to match.
    /// </summary>
    public static readonly int TR_BRAKE      = Animator.StringToHash("T_Brake");

    public static readonly int B_SELECT      = Animator.StringToHash("B_Select");
    public static readonly int B_PERFECT     = Animator.StringToHash("B_Perfect");

    //PLAYER
    public static readonly int B_MOVING     = Animator.StringToHash("B_Moving");
    public static readonly int B_ALIVE      = Animator.StringToHash("B_Alive");
    public static readonly int B_CARRYING   = Animator.StringToHash("B_Carrying");
    public static readonly int BLEND_IDLE   = Animator.StringToHash("Blend_Idle");
    public static readonly int BLEND_DIE    = Animator.StringToHash("Blend_Die");
    public static readonly int I_WEAPON     = Animator.StringToHash("I_Weapon");
    public static readonly int B_ATTACK     = Animator.StringToHash("B_Attack");

    public static readonly int TR_DEFAULT     = Animator.StringToHash("TR_Default");
    public static readonly int TR_IMPACT      = Animator.StringToHash("TR_Impact");
    public static readonly int TR_LIFEOVER    = Animator.StringToHash("TR_LifeOver");

    public static readonly int B_RUNNING   = Animator.StringToHash("B_Running");
    public static readonly int B_FLYING    = Animator.StringToHash("B_Flying");
    public static readonly int B_CROUCH    = Animator.StringToHash("B_Crouch");
    public static readonly int B_FLIPPING  = Animator.StringToHash("B_Flipping");
    public static readonly int B_HITFALLING = Animator.StringToHash("B_HitFalling");
    public static readonly int B_CLIMBING  = Animator.StringToHash("B_Climbing");
    public static readonly int I_CLIMBDIRECTION = Animator.StringToHash("I_ClimbDirection");
    public static readonly int TR_JUMP     = Animator.StringToHash("TR_Jump");
    public static readonly int TR_GROUNDED = Animator.StringToHash("TR_Grounded");

    public static readonly int TR_TELEPORT = Animator.StringToHash("TR_Teleport");
    public static readonly int TR_TELEPORTAPPEAR = Animator.StringToHash("TR_TeleportAppear");

    public static readonly int B_SHIELDING = Animator.StringToHash("B_Shielding");

    public static readonly int B_PUKING      = Animator.StringToHash("B_Puking");
    public static readonly int B_CALLING     = Animator.StringToHash("B_Calling");

    public static readonly int TR_VICTORY    = Animator.StringToHash("TR_Victory");

    public static readonly int BT_ORIENTATION = Animator.StringToHash("BT_Orientation");
    public static readonly int B_LOW          = Animator.StringToHash("B_Low");
    public static readonly int B_ACTIVE       = Animator.StringToHash("B_Active");
    public static readonly int B_LOADING      = Animator.StringToHash("B_Loading");

    public static readonly int TR_DESTROY     = Animator.StringToHash("TR_Destroy");
    public static readonly int TR_FINISH      = Animator.StringToHash("TR_Finish");
    public static readonly int B_SHOW         = Animator.StringToHash("B_Show");
    public static readonly int B_OPERATIVE    = Animator.StringToHash("B_Operative");

    public static readonly int TR_CHARGE    = Animator.StringToHash("TR_Charge");
    public static readonly int TR_LOADED    = Animator.StringToHash("TR_Loaded");

    /// <summary>
    /// An id carries no parameter type; the caller must use the Animator setter that matches the
    /// type the controller declares for that name.
    /// </summary>
    public static readonly int F_RANDOM    = Animator.StringToHash("F_Random");
    public static readonly int F_GENERIC   = Animator.StringToHash("F_Generic");
}

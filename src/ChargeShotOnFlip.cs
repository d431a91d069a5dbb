/*
 * Makes a player's charge-capable weapons fire fully charged shots right after a flip ends. Start
 * puts this component in front of each of the player's three weapon triggerers that has chargeShot
 * set, saving the delegate that was there before, and subscribes to the move controller's flip
 * events. A three-state FSM, advanced each frame by InGameTime.deltaTime, sets chargeShots: true
 * in Charged for secondsAfterFlipping after a flip ends, and false in Idle and in ChainingFlip.
 * ChainingFlip flips the player again once timeBeforeChainedFlip has passed. OnWeaponWillAttack
 * sets the charge time when charging applies and then defers to the saved delegate. Unsubscribe
 * puts the saved delegates back.
 */
using GARNOVO;
using System.Collections.Generic;
using UnityEngine;

public class ChargeShotOnFlip : MonoBehaviour, WeaponTriggererDelegate
{
    [Tooltip("Player that flips and charges shots")]
    [SerializeField]
    protected PlayerActionManager player;
    protected PlayerMoveController moveController;

    public const int State_Idle = 0;
    public const int State_Charged = 1;
    public const int State_ChainingFlip = 2;

    public bool chargeShots { get; protected set; }

    protected FSM fsm;

    [SerializeField]
    protected float secondsAfterFlipping = 0.15f;

    [SerializeField]
    protected bool chainFlips = true;

    [SerializeField]
    protected float timeBeforeChainedFlip = 0.1f;

    /// <summary>
    /// Each pair holds a triggerer and the delegate it had before this component took its place, or
    /// null if it had none. The pair is used both to forward calls and to restore the delegate in
    /// Unsubscribe.
    /// </summary>
    protected List<Pair<WeaponAttackTriggerer, WeaponTriggererDelegate>> triggerersToDelegates = new List<Pair<WeaponAttackTriggerer, WeaponTriggererDelegate>>();

    #region Unity Events

    void Start()
    {
        if(player != null)
        {
            SubscribeTriggerer(player.basicWeaponTriggerer);
            SubscribeTriggerer(player.specialWeaponTriggerer);
            SubscribeTriggerer(player.supportWeaponTriggerer);

            moveController = player.moveController;
            if(moveController != null)
            {
                moveController.flipListeners += OnPlayerFlipped;
            }
        }
            
        fsm = new FSM();
        fsm.AddState(State_Idle, Idle);
        fsm.AddState(State_Charged, Charged);
        fsm.AddState(State_ChainingFlip, ChainingFlip);

        // Starts in Idle, so chargeShots is false until a flip ends.
        fsm.Setup(State_Idle);
    }

    void OnDestroy()
    {
        Unsubscribe();
    }
        
    #endregion

    public void Unsubscribe()
    {
        if(moveController != null)
        {
            moveController.flipListeners -= OnPlayerFlipped;
        }

        for(int i = 0; i < triggerersToDelegates.Count; i++)
        {
            var pair = triggerersToDelegates[i];
            if(pair.First != null)
            {
                // Restores the saved delegate, which may be null. The list itself is kept.
                pair.First.triggererDelegate = pair.Second;
            }
        }
    }

    protected void SubscribeTriggerer(WeaponAttackTriggerer triggerer)
    {
        // Triggerers without chargeShot are left with their own delegate.
        if(triggerer == null || !triggerer.chargeShot) return;

        WeaponTriggererDelegate triggererDelegate = triggerer.triggererDelegate;
        if(triggererDelegate == null)
        {
            triggerersToDelegates.Add(new Pair<WeaponAttackTriggerer, WeaponTriggererDelegate>(triggerer, null));
            triggerer.triggererDelegate = this;
        }
        else
        {
            // If the triggerer is already listed and now points at another delegate, that delegate
            // replaces the saved one instead of adding a second pair for the same triggerer.
            for(int i = 0; i < triggerersToDelegates.Count; i++)
            {
                var pair = triggerersToDelegates[i];
                if(pair.First == triggerer && triggererDelegate != this)
                {
                    pair.Second = triggererDelegate;
                    triggerer.triggererDelegate = this;
                    return;
                }
            }

            triggerersToDelegates.Add(new Pair<WeaponAttackTriggerer, WeaponTriggererDelegate>(triggerer, triggererDelegate));
            triggerer.triggererDelegate = this;
        }
    }

    void Update()
    {
        fsm.Update(InGameTime.deltaTime);
    }

    protected void Idle(bool changedState, float timeInState, float deltaTime)
    {
        if(changedState)
        {
            chargeShots = false;
        }
    }

    protected void Charged(bool changedState, float timeInState, float deltaTime)
    {
        if(changedState)
        {
            chargeShots = true;
        }

        // With secondsAfterFlipping at 0.15, a shot counts as charged only while the Charged state
        // is no more than 0.15 s old.
        if(timeInState > secondsAfterFlipping)
        {
            fsm.TransitionTo(State_Idle);
        }
    }

    void ChainingFlip(bool changedState, float timeInState, float deltaTime)
    {
        if(changedState)
        {
            chargeShots = false;
        }

        // The chained flip happens once, after timeBeforeChainedFlip, and the FSM then returns to
        // Idle.
        if(timeInState > timeBeforeChainedFlip)
        {
            moveController.Flip();
            fsm.TransitionTo(State_Idle);
        }
    }

    /// <summary>
    /// Only a flip ending (isFlipping false, wasFlipping true) opens the charge window. Any other
    /// flip notification goes to Idle, which also cancels a pending chained flip.
    /// </summary>
    protected void OnPlayerFlipped(PlayerMoveController moveController, bool isFlipping, bool wasFlipping)
    {
        if(!isFlipping && wasFlipping)
        {
            fsm.TransitionTo(State_Charged);
        }
        else
        {
            fsm.TransitionTo(State_Idle);
        }
    }

    /// <summary>
    /// Forwards to the delegate saved for this triggerer, from the first matching pair; nothing is
    /// forwarded if none was saved.
    /// </summary>
    public void OnWeaponStartedCharging(WeaponAttackTriggerer triggerer, Weapon weapon)
    {
        for(int i = 0; i < triggerersToDelegates.Count; i++)
        {
            var pair = triggerersToDelegates[i];
            if(pair.First == triggerer)
            {
                if(pair.Second != null)
                {
                    pair.Second.OnWeaponStartedCharging(triggerer, weapon);
                }

                return;
            }
        }
    }

    public bool OnWeaponWillAttack(WeaponAttackTriggerer triggerer, Weapon weapon, Damageable target, ref float chargeTime)
    {
        // The charge is decided before forwarding, so the saved delegate sees the raised
        // chargeTime and can still refuse the attack by returning false.
        bool shouldChargeShot = enabled && chargeShots;
        if(shouldChargeShot)
        {
            // Sets the weapon's full charge time. With chainFlips on, a charged shot then starts
            // the wait for the automatic follow-up flip.
            chargeTime = weapon.timeToCharge;

            if(chainFlips) fsm.TransitionTo(State_ChainingFlip);
            else fsm.TransitionTo(State_Idle);
        }

        // With no saved delegate, the attack is allowed.
        var returnValue = true;
        for(int i = 0; i < triggerersToDelegates.Count; i++)
        {
            var pair = triggerersToDelegates[i];
            if(pair.First == triggerer)
            {
                if(pair.Second != null)
                {
                    returnValue = returnValue && pair.Second.OnWeaponWillAttack(triggerer, weapon, target, ref chargeTime);
                }

                break;
            }
        }

        return returnValue;
    }
}

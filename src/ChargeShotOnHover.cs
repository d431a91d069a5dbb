/*
 * Gives a player's charge-capable weapons charged shots when the player shoots in rhythm while
 * moveController.canJump is false. Subscribing works as in the flip variant and also adds a
 * listener for each weapon's attacks. Every frame, Update decides chargeShots. The first shot of a
 * streak qualifies when jumpTime is near maximumJumpTime. A later shot qualifies when it comes
 * between minSecondsAfterShot and maxSecondsAfterShot after the previous attack, and any shot can
 * be restricted to aiming straight down. An attack tried while chargeShots is false ends the
 * streak until canJump becomes true again, which also resets the counters.
 */
using GARNOVO;
using System.Collections.Generic;
using UnityEngine;

public class ChargeShotOnHover : MonoBehaviour, WeaponTriggererDelegate
{
    [Tooltip("Player that flips and charges shots")]
    [SerializeField]
    protected PlayerActionManager player;
    protected UserInput playerUserInput;

    [Tooltip("0 = disabled, -1 = infinite, other = up to that amount before landing")]
    [SerializeField]
    int maxConsecutiveShots = 0;

    /// <summary>
    /// Attacks counted into the current streak; with maxConsecutiveShots at 0, the test
    /// currentShots &lt; 0 never passes, so nothing is charged.
    /// </summary>
    int currentShots = 0;
    /// <summary>
    /// Attacks approved by OnWeaponWillAttack but not yet reported through the weapon's
    /// attackListeners.
    /// </summary>
    int pendingShots = 0;

    /// <summary>
    /// InGameTime.time of the most recent attack event; it sets the timing window for the next
    /// shot.
    /// </summary>
    float lastShotTime = 0;
    bool failedStreak = false;

    public bool chargeShots { get; protected set; }

    protected PlayerMoveController moveController;

    [Tooltip("Minimum/Maximum time between shots to be elegible for being charged")]
    [SerializeField]
    protected float minSecondsAfterShot = 0.1f;

    [Tooltip("Minimum/Maximum time between shots to be elegible for being charged")]
    [SerializeField]
    protected float maxSecondsAfterShot = 0.2f;

    [Tooltip("Threshold around the maximum jumping time, which is considered valid for the first charged shot")]
    [SerializeField]
    protected float jumpTimeThreshold = 0.075f;

    [Tooltip("Charge only when aiming down?")]
    [SerializeField]
    protected bool onlyAimingDown = true;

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
            playerUserInput = player.userInput;
        }
    }

    void OnDestroy()
    {
        Unsubscribe();
    }
        
    #endregion

    public void Unsubscribe()
    {
        for(int i = 0; i < triggerersToDelegates.Count; i++)
        {
            var pair = triggerersToDelegates[i];
            if(pair.First != null)
            {
                pair.First.triggererDelegate = pair.Second;

                var weapon = pair.First.weapon;
                if(weapon != null)
                {
                    weapon.attackListeners -= OnWeaponAttacked;
                }
            }
        }
    }

    protected void SubscribeTriggerer(WeaponAttackTriggerer triggerer)
    {
        if(triggerer == null || !triggerer.chargeShot) return;

        WeaponTriggererDelegate triggererDelegate = triggerer.triggererDelegate;
        if(triggererDelegate == null)
        {
            triggerersToDelegates.Add(new Pair<WeaponAttackTriggerer, WeaponTriggererDelegate>(triggerer, null));
            triggerer.triggererDelegate = this;
        }
        else
        {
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

        // Unsubscribe removes the attack listener for every tracked triggerer.
        var weapon = triggerer.weapon;
        if(weapon != null)
        {
            weapon.attackListeners += OnWeaponAttacked;
        }
    }

    void Update()
    {
        // Charging requires canJump to be false; canJump being true is what resets the streak
        // below.
        var isOnAir = moveController.canJump;
        chargeShots = !failedStreak && !isOnAir && (maxConsecutiveShots < 0 || currentShots < maxConsecutiveShots);

        if(chargeShots)
        {
            float timeJumping = moveController.jumpTime;
            float maxTime = moveController.maximumJumpTime;

            float npt = maxTime - timeJumping;
            // First-shot window around the top of the jump. Example: with maximumJumpTime 0.5,
            // threshold 0.075 and holdJumpTime 0, npt must be under 0.075 and above -0.075, so
            // jumpTime must lie between 0.425 and 0.575. A larger holdJumpTime raises only the
            // upper limit.
            chargeShots = currentShots == 0 && npt < jumpTimeThreshold && -(npt) - moveController.holdJumpTime < jumpTimeThreshold;

            float now = InGameTime.time;

            // Rhythm window for later shots. For example, with a last shot at 2.0 s and limits of
            // 0.1 and 0.2, a shot charges from 2.1 s up to, but not including, 2.2 s.
            chargeShots = chargeShots || (now < lastShotTime + maxSecondsAfterShot && now >= lastShotTime + minSecondsAfterShot);

            if(chargeShots && onlyAimingDown && playerUserInput != null)
            {
                // Only the Down direction qualifies; diagonals do not count as down here.
                chargeShots = DirectionUtilities.AreEqual(Directions.Down, DirectionUtilities.VectorToDirectionStrict(playerUserInput.directionalInput, 0));
            }
        }
        else if(isOnAir)
        {
            // Reached only while canJump is true, and only if the gate above failed: the failure
            // flag and both counters are reset for the next streak.
            failedStreak = false;
            pendingShots = currentShots = 0;
        }
    }

    #region WeaponTriggererDelegate 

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
        bool shouldChargeShot = enabled && chargeShots;
        if(shouldChargeShot)
        {
            chargeTime = weapon.timeToCharge;
        }

        // Uses chargeShots rather than shouldChargeShot, so any attempt outside the window ends
        // the streak, and a qualifying attempt keeps it going.
        failedStreak = !chargeShots;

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

        // Counted only when the saved delegate did not refuse; OnWeaponAttacked later moves it
        // into currentShots.
        if(returnValue) pendingShots++;
        return returnValue;
    }

    protected void OnWeaponAttacked(Weapon weapon, float chargedRatio)
    {
        int oldShots = currentShots;
        // At most one pending shot is counted per attack event. For example, with pending 1 and
        // current 0, the result is current 1 and pending 0; with pending 0, nothing changes except
        // lastShotTime.
        currentShots += Mathf.Min(1, pendingShots);
        pendingShots -= (currentShots - oldShots);
        lastShotTime = InGameTime.time;
    }

    #endregion
}

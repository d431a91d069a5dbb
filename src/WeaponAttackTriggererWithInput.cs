/*
 * Drives a weapon from the key events of a UserInput, and assigning userInput moves the key
 * subscription to the new source. Each key event goes through one of three modes. In plain mode,
 * shots fire on the watched key state. In charge or click mode, shots are timed between press and
 * release. In continuous mode, fire repeats until the key goes up.
 */
using UnityEngine;

/// <summary>
/// A weapon attack trigger with support for charged and continuous shots.
/// </summary>
public class WeaponAttackTriggererWithInput : WeaponAttackTriggerer
{
    public bool useClick;

    protected UserInput mUserInput;
    // If the charge shot didn't start, waitingForDownKey will be true and
    // the charge shot won't start before the player presses the hold key
    public bool waitingForDownKey
    {
        get;
        protected set;
    }

    public KeyState stateToWatch = KeyState.Down;
    public ActionKey keyToWatch = ActionKey.Shot;

    [Tooltip("If there is no input, should reset the direction to a default rotation?")]
    [SerializeField]
    protected bool resetOrientationIfNoDirection = true;

    public virtual UserInput userInput
    {
        get
        {
            return mUserInput;
        }

        set
        {
            if (mUserInput == value) return;

            // Unsubscribe to the previous user input, if it was assigned
            if (userInput != null)
            {
                userInput.keyListeners -= OnKeyEvent;
            }

            mUserInput = value;

            // Subscribe to the new provided user input
            if (userInput != null)
            {
                userInput.keyListeners += OnKeyEvent;
            }
        }
    }

    private void Awake()
    {
        // Covers an input that was assigned before Awake; later assignments subscribe through the
        // setter.
        if (userInput != null)
        {
            userInput.keyListeners += OnKeyEvent;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (userInput != null)
        {
            userInput.keyListeners -= OnKeyEvent;
        }
    }

    protected override void OnDisable()
    {
        // Continuous fire is treated as stopped whenever the component is disabled.
        mAttackingContinuously = false;
        base.OnDisable();
    }

    private void LateUpdate()
    {
        // Cleared after every frame, so the flag is true only during the frame in which a
        // continuous key event arrived.
        mAttackingContinuously = false;
    }

    public override void CancelAttack()
    {
        if (chargeShot || continuous)
        {
            weapon.chargeTime = 0;
            weapon.StopAttack();

            // Set so that a release after cancelling cannot fire until the key is pressed again.
            waitingForDownKey = true;
        }
    }

    public override void UpdateRotation(Vector3 rawMovement, bool resetOrientationIfNoDirection = true)
    {
        // The argument is ignored; the serialized field decides whether the orientation resets
        // when there is no direction.
        base.UpdateRotation(rawMovement, this.resetOrientationIfNoDirection);
    }

    protected virtual void OnKeyEvent(ActionKey key, KeyState keyState)
    {
        // && binds before ||, so with keyToWatch set to Any every key passes, and otherwise only
        // the watched key does. An inactive or blocked triggerer ignores all keys.
        if (!active || !canAttack || keyToWatch != ActionKey.Any && key != keyToWatch) return;

        if (!continuous)
        {
            if (chargeShot || useClick)
            {
                if (keyState == KeyState.Down)
                {
                    if (triggererDelegate != null)
                    {
                        triggererDelegate.OnWeaponStartedCharging(this, weapon);
                    }
                    // Reset the charge time
                    weapon.chargeTime = 0;
                    // The press time is stored so that a later release can measure how long the
                    // key was held.
                    currentChargeTime = InGameTime.time;
                    waitingForDownKey = false;
                    // With stateToWatch set to Down, the shot also fires on press.
                    if (keyState == stateToWatch)
                        Attack();
                }
                else if (!waitingForDownKey)
                {
                    // This is the held duration: a press at 3.0 and a release at 3.8 give 0.8.
                    float chargeTime = InGameTime.time - currentChargeTime;

                    // Events that arrive before minTimeBetweenAttacks has passed since the press
                    // are dropped without storing the charge.
                    if (chargeTime < minTimeBetweenAttacks) return;

                    weapon.chargeTime = chargeTime;
                    if (keyState == KeyState.Up)
                    {
                        if (useClick)
                        {
                            // Click mode fires only when the key was held for less than 0.2 s.
                            if (weapon.chargeTime < 0.2f)
                                Attack(chargeTime);
                        }
                        else if (weapon.chargeTime > minTimeBetweenAttacks)
                        {
                            Attack(chargeTime);
                        }
                        else
                        {
                            // The hold was too short to count as a charge, so the stored charge is
                            // cleared.
                            weapon.chargeTime = 0;
                        }
                    }
                }
            }
            else
            {
                if (keyState == stateToWatch)
                    Attack();
            }
        }
        else
        {
            // Click events are ignored in continuous mode; every other state except Up repeats an
            // uncharged attack.
            if (keyState == KeyState.Click) return;

            if (keyState == KeyState.Up)
            {
                CancelAttack();
                return;
            }

            mAttackingContinuously = true;
            Attack(0);
        }
    }
}

/*
 * Drives one nuclear strike as a timed state machine. LaunchBomb enables the component, places or
 * creates the missile and enters Falling. Update then adds in-game time to currentTime and hands
 * control to the handler for the current state. Falling moves the missile until secondsToExplode
 * passes. Exploding notifies listeners and, after a short grace, kills players outside
 * nukeSafePlayerDetector until secondsHazard passes. Recovering waits secondsRecover, then stops
 * the explosion sound and returns to None, so defaults give 5 + 3 + 6 = 14 seconds.
 */
using UnityEngine;
using System.Collections.Generic;
using GARNOVO;

/// <summary>
/// This class handles the behaviour of the Atomic Bomb.
/// </summary>
public class AtomicBomb : MonoBehaviour
{
    public delegate void BombListeners(AtomicBomb atomicBomb);

    public enum BombState
    {
        Falling,
        Exploding,
        Recovering,
        None
    }

    public float currentTime
    {
        get
        {
            return mCurrentTime;
        }
        protected set
        {
            mCurrentTime = value;
        }
    }

    protected float mCurrentTime;

    public float secondsToExplode = 5;
    /// <summary>
    /// After the missilte starts exploding, the level still feels the effect of the hazard for this amount of seconds.
    /// </summary>
    public float secondsHazard = 3;
    /// <summary>
    /// Time the bomb spends ending the hazard, while the player can't do anything.
    /// After recovering ends, the bomb stops itself.
    /// </summary>
    public float secondsRecover = 6;

    protected BombState mState = BombState.None;
    /// <summary>
    /// Assigning a different state resets currentTime, so each handler measures time from entry
    /// into its own state; assigning the current state changes nothing.
    /// </summary>
    public BombState state
    {
        get
        {
            return mState;
        }
        protected set
        {
            if(mState == value)
            {
                return;
            }
            mState = value;
            currentTime = 0;
        }
    }

    [SerializeField]
    protected GARNOVO.FMODExtensions.FMODEventWrapper fallingEvent;
    [SerializeField]
    protected GARNOVO.FMODExtensions.FMODEventWrapper explosionEvent;

    [SerializeField]
    protected float cameraShake = 2;

    [SerializeField]
    protected GameObject missilePrefab;

    protected GameObject missile;

    public Vector3 missileLaunchPosition;

    [SerializeField]
    protected float missileSpeed = 0.1f;

    public PlayerDetector nukeSafePlayerDetector;

    [SerializeField]
    protected Animator animator;
    
    /// <summary>
    /// These are static, so subscribers hear about every bomb instance; each is invoked with the
    /// bomb that raised it.
    /// </summary>
    public static BombListeners bombLaunchedListeners;
    public static BombListeners bombExplodedListeners;

    void Awake()
    {
        // Keeps Update from running, and the clock from advancing, until LaunchBomb enables the
        // component.
        enabled = false;
    }

    void Start()
    {
        explosionEvent.Initialize(transform);
        fallingEvent.Initialize(transform);
    }

    void OnDestroy()
    {
        if(fallingEvent != null)
        {
            fallingEvent.Stop();
        }
    }

    void Update()
    {
        currentTime += InGameTime.deltaTime;

        switch(state)
        {
            case BombState.Falling:
                UpdateFalling();
                break;
            case BombState.Exploding:
                UpdateExploding();
                break;
            case BombState.Recovering:
                UpdateRecovering();
                break;
        }
    }

    protected void UpdateFalling()
    {
        if(currentTime > secondsToExplode)
        {
            state = BombState.Exploding;

            Shake.StartCameraShake(cameraShake);
            if(animator != null)
            {
                animator.SetBool(HashedParameters.B_ACTIVE, true);
            }
            if(bombExplodedListeners != null)
            {
                bombExplodedListeners(this);
            }

            if(missile != null)
            {
                // The missile is hidden, not destroyed, so KillPlayer can still use its transform
                // as the damage source.
                missile.SetActive(false);
            }

            explosionEvent.Start();
            fallingEvent.Stop();
        }
        else
        {
            if(missile != null)
            {
                // Gravity is used as a direction and rate at constant speed, not as acceleration:
                // with gravity (0, -9.81) and missileSpeed 0.1 the missile drops about 0.98 units
                // per second.
                var down = (Vector3)Physics2D.gravity;
                missile.transform.position += down * InGameTime.deltaTime * missileSpeed;
            }

            fallingEvent.UpdatePosition();
        }
    }

    protected void UpdateExploding()
    {
        if(currentTime > secondsHazard)
        {
            state = BombState.Recovering;
            if(animator != null)
            {
                animator.SetBool(HashedParameters.B_ACTIVE, false);
            }
        }
        else if(currentTime > 0.25f)
        {
            // Damage begins only after 0.25 seconds of exploding and repeats every frame until
            // secondsHazard passes.
            CheckPlayersSafe();
        }
    }

    protected void UpdateRecovering()
    {
        if(currentTime > secondsRecover)
        {
            explosionEvent.Stop();
            state = BombState.None;
            return;
        }
    }

    public void LaunchBomb()
    {
        enabled = true;

        if(missile == null)
        {
            // The missile is created once and reused by later launches of the same bomb.
            missile = GameObjectUtils.Instantiate(missilePrefab);
        }

        if(missile != null)
        {
            missile.SetActive(true);
            missile.transform.position = missileLaunchPosition;
        }

        state = BombState.Falling;
        // Needed when relaunching while already Falling, because the state setter skips the reset
        // when the value is unchanged.
        currentTime = 0;

        // AtomicBombLauncher calls LaunchBomb right after instantiating, before Start has run, so
        // the event is initialized here before StartAt.
        fallingEvent.Initialize(transform);
        fallingEvent.StartAt(missileLaunchPosition);

        if(bombLaunchedListeners != null)
        {
            bombLaunchedListeners(this);
        }
    }

    protected void CheckPlayersSafe()
    {
        PlayerActionManager[] players = PlayerActionManager.GetPlayers();
        
        if(nukeSafePlayerDetector != null)
        {
            // When the detector holds as many players as exist, everyone counts as safe and the
            // loop is skipped; without a detector nobody is killed.
            if(nukeSafePlayerDetector.numberOfPlayersDetected == players.Length)
            {
                return;
            }

            HashSet<PlayerActionManager> playersInside = nukeSafePlayerDetector.playersDetected;

            for(int i = 0; i < players.Length; ++ i)
            {
                PlayerActionManager player = players[i];
                if(playersInside.Contains(player))
                {
                    continue;
                }
                KillPlayer(player);
            }
        }
    }

    protected void KillPlayer(PlayerActionManager player)
    {
        if(player.damageable == null)
        {
            return;
        }
        
        // Players without a damageable are skipped; others are forced to die with the missile, or
        // the bomb itself if there is no missile, as the source.
        player.damageable.ForceDeath(missile != null ? missile.transform : transform);
    }
}

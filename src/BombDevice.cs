/*
 * A timed bomb that, once armed, counts down in game time and explodes when the count reaches zero
 * or, if detonateWithDamage is set, when its Damageable's listeners fire. Its state moves from
 * Disarmed to Armed, from Armed to Stopped when disarmed, back to Armed when re-armed, and finally
 * to Exploded, after which the armed setter changes nothing. Each instance joins a static list,
 * plays FMOD events for arming and ticking, and notifies armedListeners and explosionListeners. A
 * player arms it by using it while carrying a BombDetonator.
 */
using System.Collections.Generic;
using UnityEngine;
using GARNOVO.FMODExtensions;

public class BombDevice : MonoBehaviour, IPlayerInteractable
{
    public delegate void BombEvent(BombDevice bomb);

    public enum BombState : int
    {
        Disarmed = 0,
        Armed = 1,
        Stopped = 2,
        Exploded = 3,
    }

    protected BombState mState = BombState.Disarmed;

    protected static List<BombDevice> detonators = new List<BombDevice>(2);

    public BombState state
    {
        get
        {
            return mState;
        }

        protected set
        {
            mState = value;
        }
    }


    public bool armed
    {
        get
        {
            return state == BombState.Armed;
        }

        // Setting true from Disarmed records armingTime, while re-arming from Stopped keeps the
        // first value; setting true while already Armed changes nothing and notifies nobody.
        // Setting false turns the component off, which stops Update and with it the countdown.
        // Every other set updates the animator and fires armedListeners, even a false that was
        // already false.
        protected set
        {
            if (state == BombState.Exploded)
            {
                return;
            }
            if (value)
            {
                if (state == BombState.Armed)
                {
                    return;
                }
                if (state == BombState.Disarmed)
                {
                    armingTime = Time.time;
                }
                state = BombState.Armed;
                enabled = true;
                if(armedEvent != null)
                {
                    armedEvent.Start();
                }
            }
            else
            {
                if (state == BombState.Armed)
                {
                    state = BombState.Stopped;
                }
                enabled = false;
            }
            if (animator != null)
            {
                animator.SetBool(HashedParameters.B_OPERATIVE, armed);
            }

            if (armedListeners != null)
            {
                armedListeners(this);
            }
        }
    }

    [SerializeField]
    protected FMODEventWrapper tickingBombEvent;

    [Tooltip("Name of parameter = 'Time', in seconds")]
    [SerializeField]
    protected FMODParameterWrapper tickingBombParameter;

    public static int hashed_B_Armed = HashedParameters.B_OPERATIVE;

    public Animator animator;

    [SerializeField]
    protected FMODEventWrapper armedEvent;

    protected Damageable damageable;

    public BombEvent armedListeners;

    public BombEvent explosionListeners;

    public bool canBeDisarmed = true;

    [SerializeField]
    protected float mDetonationSeconds = 90;
    [Tooltip("Helps correcting the time so it is easier for one player")]
    public float timeFactorSinglePlayer = 1.2f;
    /// <summary>
    /// With a single player the fuse is stretched: the default 90 seconds times 1.2 gives 108.
    /// </summary>
    public float detonationSeconds {
        get
        {
            if (PlayerActionManager.GetPlayers().Length > 1)
            {
                return mDetonationSeconds;
            }
            return mDetonationSeconds * timeFactorSinglePlayer;
        }
        set
        {
            mDetonationSeconds = value;
        }
    }

    public float timeLeft { get; protected set; }

    protected float armingTime = float.MaxValue;

    public bool detonateWithDamage = true;

    void Awake()
    {
        detonators.Add(this);
    }

    // Use this for initialization
    void Start()
    {
        armedEvent.Initialize(transform);
        tickingBombEvent.Initialize(transform);
        tickingBombParameter = tickingBombEvent.GetParameter("Time");

        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }

        if (detonateWithDamage)
        {
            damageable = GetComponent<Damageable>();
            if (damageable != null)
            {
                damageable.listeners += OnBombDestroyed;
            }
        }
        // Re-applying the stored values runs the armed setter once, so a bomb that starts Disarmed
        // leaves Start with the component disabled and the animator flag off.
        state = state;
        armed = armed;
    }

    protected void OnDestroy()
    {
        if (damageable != null)
        {
            damageable.listeners -= OnBombDestroyed;
        }

        if (detonators.Contains(this))
        {
            detonators.Remove(this);
        }

        tickingBombEvent.Stop();
    }


    public static List<BombDevice> GetDetonators()
    {
        return detonators;
    }

    void Update()
    {
        // InGameTime.deltaTime is 0 during stop time, so the countdown pauses along with it.
        timeLeft -= InGameTime.deltaTime;

        if (timeLeft <= 0)
        {
            timeLeft = 0;
            if (state == BombState.Armed)
            {
                Detonate();
            }
        }
        if (tickingBombParameter != null)
        {
            tickingBombParameter.SetValue(timeLeft);
        }
    }

    public void ArmBomb()
    {
        // Only a bomb that is not armed gets a fresh full countdown, so re-arming a Stopped bomb
        // restarts from detonationSeconds rather than from the time that was left.
        if (armed == false)
        {
            timeLeft = detonationSeconds;
        }
        armed = true;
    }

    public void Detonate()
    {
        // A second call returns here, so explosionListeners fire at most once per bomb.
        if (state == BombState.Exploded)
        {
            return;
        }

        state = BombState.Exploded;
        canBeDisarmed = false;
        armed = false;

        if (explosionListeners != null)
        {
            explosionListeners(this);
        }
    }

    public void UpdateTicking(bool ticking)
    {
        if (ticking == false)
        {
            tickingBombEvent.Stop();
        }
        else
        {
            tickingBombEvent.Start();
            tickingBombParameter.SetValue(timeLeft);
        }
    }

    protected void OnBombDestroyed(Damageable damaged)
    {
        if (detonateWithDamage)
        {
            Detonate();
        }
    }

    public bool UseByPlayer(PlayerActionManager player)
    {
        // Refused while armed or without a player. A true result only means the use was accepted,
        // because a player carrying no BombDetonator changes nothing.
        if (armed)
        {
            return false;
        }

        if (player == null)
        {
            return false;
        }

        BombDetonator playercharge = BombDetonator.DeviceForPlayer(player);
        if (playercharge != null)
        {
            playercharge.UseWithDetonator(this);
        }

        return true;
    }
}

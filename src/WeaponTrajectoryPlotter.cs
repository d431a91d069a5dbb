/*
 * Draws the predicted flight path of a throwing weapon's projectile with a Vectrosity line, and
 * plays an aiming sound while the shot charges. Update runs a four-state machine. Hidden moves to
 * Loading once the weapon holds charge. Loading plots the path for the current charge ratio, then
 * moves to Full at the weapon's full charge time or to Shot when the charge drops to zero. Shot
 * keeps the fired path visible for persistanceTimeAfterShooting before returning to Hidden. The
 * weapon's attack event also forces Shot and records the muzzle pose at firing, and each state
 * runs its entry actions once, on its first frame.
 */
using UnityEngine;
using Vectrosity;
using FMODUnity;
using FMOD.Studio;
using GARNOVO;
using GARNOVO.FMODExtensions;
using Collections = System.Collections;

public class WeaponTrajectoryPlotter : MonoBehaviour
{
    public ThrowingWeapon weapon;
    public WeaponAttackTriggerer weaponTriggerer;

    protected Rigidbody2D projectileRB;
    [Tooltip("This will be played when the player is aiming")] [SerializeField]
    protected FMODEventWrapper aimingEvent;
    protected EventInstance aimingEventInternal;

    protected Canvas vectorCanvas;
    protected VectorObject2D vectorObject;
    public GameObject vectorPrefab;
    public Material lineMaterial;
    public Texture2D lineTexture;
    public Gradient colorGradient;

    protected VectorLine line;
    public float simulatedTime = 0.35f; // Seconds
    /// <summary>
    /// Filled in place by each plot; Awake fixes its length to pointsComputed.
    /// </summary>
    protected Vector2[] points = new Vector2[0];

    [Header("Used without canvas vector object")]
    public int pointsComputed = 4;
    public int segments = 20;
    public float width = 5;
    public float dotsSpeedFactor = 4.0f;

    protected Vector3 shootingPosition;
    protected Vector3 shootingDirection;
    protected float shootingRatio;
    public Animator animator;

    public float persistanceTimeAfterShooting = 1.0f;

    protected static int hashed_TR_Shot = Animator.StringToHash("TR_Shot");

    /// <summary>
    /// Hidden shows nothing, Loading shows a charging path, Full shows the path at full force, and
    /// Shot briefly keeps the fired path.
    /// </summary>
    public enum State
    {
        Hidden,
        Loading,
        Full,
        Shot
    }

    protected State mState = State.Hidden;
    /// <summary>
    /// Set by the state setter and cleared by the new state's handler once its entry actions have
    /// run.
    /// </summary>
    protected bool changedState;
    protected float timeInState;

    public State state
    {
        get
        {
            return mState;
        }
        protected set
        {
            // Re-assigning the current state leaves its timer and entry flag untouched.
            if (mState == value) return;

            mState = value;
            changedState = true;
            timeInState = 0;
        }
    }

    private void Awake()
    {
        if (vectorPrefab != null)
        {
            // The prefab supplies the canvas and the vector object, and its animator replaces the
            // serialized one.
            GameObject newObj = GameObjectUtils.Instantiate(vectorPrefab, false);
            vectorCanvas = newObj.GetComponent<Canvas>();
            vectorObject = newObj.GetComponentInChildren<VectorObject2D>();
            animator = newObj.GetComponent<Animator>();
        }
            
        if (vectorObject != null)
        {
            line = vectorObject.vectorLine;
            if (line != null)
            {
                // With a prefab line, its own segment and point counts override the serialized
                // ones, so the points array matches that line.
                segments = line.GetSegmentNumber();
                pointsComputed = line.points2.Count;
            }
            vectorObject.enabled = false;
        }

        if (vectorCanvas != null)
        {
            // Detached from the parent and placed at the origin, so the line's points can be given
            // in world coordinates, independent of this object.
            vectorCanvas.transform.SetParent(null, true);
            vectorCanvas.transform.position = Vector3.zero;
        }

        if (line == null)
        {
            // A capacity of segments + 1 fits the segment endpoints of a continuous line.
            line = new VectorLine("Path", new System.Collections.Generic.List<Vector2>(segments + 1), lineTexture, width, LineType.Continuous, Joins.Weld)
            {
                material = lineMaterial,
                textureScale = 3
            };

            System.Collections.Generic.List<Color32> colors = new System.Collections.Generic.List<Color32>(segments);
            for (int i = 0; i < segments; i++)
            {
                // One gradient sample per segment: with 20 segments, the keys are 0, 0.05 and so
                // on up to 0.95.
                colors.Add(colorGradient.Evaluate(i / (float)segments));
            }

            line.SetColors(colors);
        }

        if (line != null)
        {
            line.active = false;
        }
        // Sized only after pointsComputed has its final value.
        points = new Vector2[pointsComputed];
    }

    // Use this for initialization
    void Start ()
    {
        aimingEvent.Initialize(transform);
        if (aimingEvent != null)
        {
            aimingEventInternal = aimingEvent.audioEvent;
        }

        if (weapon != null)
        {
            // Attack events switch the plotter to Shot.
            weapon.attackListeners += OnWeaponAttacked;
            if (weapon.projectilePrefab != null)
            {
                // The prefab's rigidbody supplies the mass, drag and gravity scale for the
                // simulation.
                projectileRB = weapon.projectilePrefab.GetComponent<Rigidbody2D>();
            }
        }
	}

    private void OnDestroy()
    {
        if (vectorCanvas != null)
            Destroy(vectorCanvas.gameObject);

        if (weapon != null)
        {
            weapon.attackListeners -= OnWeaponAttacked;
        }
    }

    private void OnEnable()
    {
        if(line != null)
        {
            line.active = false;
        }
        // Every enable starts hidden, with the entry actions pending.
        state = State.Hidden;
    }

    private void OnDisable()
    {
        if(line != null)
        {
            line.active = false;
        }
        if (aimingEvent != null)
        {
            aimingEvent.Stop();
        }
        state = State.Hidden;
    }

    // Update is called once per frame
    void Update ()
    {
        if (line == null) return;

        if (weapon == null)
        {
            line.active = false;
            return;
        }

        // Pausing hides the path, and Hidden then waits for charge again.
        if (PauseInGame.isPaused)
            state = State.Hidden;

        switch (state)
        {
            case State.Full:
                ShowFull();
                break;
            case State.Hidden:
                Hidden();
                break;
            case State.Loading:
                ShowLoading();
                break;
            case State.Shot:
                Shot();
                break;
        }

        // Added after the handler runs, so a state entered this frame starts at one frame's time
        // instead of zero.
        timeInState += InGameTime.deltaTime;
    }

    protected void Hidden()
    {
        if (changedState)
        {
            if (aimingEvent != null)
            {
                aimingEvent.Stop();
            }
            line.active = false;
            changedState = false;
            if (animator != null)
            {
                animator.SetTrigger(HashedParameters.TR_HIDE);
            }
        }

        // Any charge moves the plotter to Loading, unless a triggerer exists and cannot attack.
        if (weapon.chargeTime > 0)
        {
            if (weaponTriggerer == null || weaponTriggerer.canAttack)
            {
                state = State.Loading;
            }
        }
    }

    protected void ShowLoading()
    {
        // Falls back to Hidden before any entry actions run if the weapon is inactive, depleted or
        // blocked.
        if (!weapon.gameObject.activeInHierarchy || weapon.IsDepleted() ||
            (weaponTriggerer != null && !weaponTriggerer.canAttack))
        {
            state = State.Hidden;
            return;
        }
        if (changedState)
        {
            if(aimingEvent != null)
            {
                aimingEvent.Start(false);
            }
            changedState = false;
            line.active = true;
            if (vectorObject != null)
            {
                vectorObject.enabled = true;
            }
            if (animator != null)
            {
                animator.SetTrigger(HashedParameters.TR_SHOW);
            }
        }

        float chargeTime = weapon.chargeTime;
        // A charge back at zero moves to Shot, which redraws the last recorded shot.
        if (chargeTime <= float.Epsilon)
        {
            state = State.Shot;
            return;
        }
        if (chargeTime >= weapon.timeToCharge)
        {
            state = State.Full;
            return;
        }

        if (aimingEventInternal != null)
        {
            // The aiming event's first parameter follows the charge ratio.
            aimingEventInternal.setParameterValueByIndex(0, weapon.chargeRatio);
        }

        PlotTrajectory(weapon.chargeRatio);
        // Unary minus applies before %, so time 2.3 with factor 4 gives -9.2 % 1 = -0.2. The
        // offset stays in (-1, 0] and scrolls the dots along the line.
        line.textureOffset = -(InGameTime.time * dotsSpeedFactor) % 1.0f;
    }

    protected void Shot()
    {
        if (changedState)
        {
            if (aimingEvent != null)
            {
                aimingEvent.Stop();
            }
            changedState = false;
            if (animator != null)
            {
                animator.SetTrigger(HashedParameters.TR_GENERIC);
            }
        }
        // Uses the pose recorded at firing, so the drawn path stays where the shot left even if
        // the muzzle moves.
        PlotTrajectory(shootingRatio, shootingPosition, shootingDirection);

        // After persistanceTimeAfterShooting, 1 s by default, the path hides.
        if (timeInState >= persistanceTimeAfterShooting)
        {
            state = State.Hidden;
            return;
        }
    }

    protected void ShowFull()
    {
        if (weaponTriggerer != null && !weaponTriggerer.canAttack)
        {
            state = State.Hidden;
            return;
        }

        if (changedState)
        {
            if (aimingEventInternal != null)
            {
                // Raises the pitch of the aiming sound on entering full charge.
                aimingEventInternal.setPitch(2.0f);
            }
            changedState = false;
            if (animator != null)
            {
                animator.SetTrigger(HashedParameters.TR_LOADED);
            }
        }
        PlotTrajectory(1.0f);
        // In Full, a charge dropping to zero moves to Shot.
        if (weapon.chargeTime <= float.Epsilon)
        {
            state = State.Shot;
            return;
        }
    }

    protected void OnWeaponAttacked(Weapon weapon_, float chargedRatio)
    {
        // The pose is read from the plotter's own weapon field, falling back to the weapon's
        // transform when no muzzle is set.
        Transform wT = weapon.weaponMuzzle;
        if (wT == null)
        {
            wT = weapon.transform;
        }

        shootingRatio = chargedRatio;
        shootingPosition = wT.position;
        // The muzzle's right axis is taken as the throw direction.
        shootingDirection = wT.right;

        state = State.Shot;
    }

    public void PlotTrajectory(float ratio)
    {
        if (weapon == null) return;

        line.active = true;

        Transform wT = weapon.weaponMuzzle;
        if (wT == null)
        {
            wT = weapon.transform;
        }
        PlotTrajectory(ratio, wT.position, wT.right);
    }

    public void PlotTrajectory(float ratio, Vector3 from)
    {
        Transform wT = weapon.weaponMuzzle;
        if (wT == null)
        {
            wT = weapon.transform;
        }
        PlotTrajectory(ratio, from, wT.right);
    }

    public void PlotTrajectory(float ratio, Vector3 from, Vector3 direction)
    {
        line.active = true;

        // Defaults used when the projectile prefab has no rigidbody.
        float gravityScale = 1;
        float mass = 1;
        float drag = 0;
        if (projectileRB != null)
        {
            gravityScale = projectileRB.gravityScale;
            mass = projectileRB.mass;
            drag = projectileRB.drag;
        }

        // The force is interpolated from minForce to maxForce by ratio; with 5 and 15, a ratio of
        // 0.5 gives 10 along the direction.
        Vector3 directionWithForce = Mathf.Lerp(weapon.minForce, weapon.maxForce, ratio) * direction;

        // Fills points with a simulated path over simulatedTime seconds without allocating a new
        // array.
        BallisticUtils.GetTrajectoryPoints2DNonAlloc(points, from, directionWithForce, mass, drag, simulatedTime, gravityScale);

        // Smooths the sampled points into the line's segments before drawing.
        line.MakeSpline(points, segments);

        line.Draw();
    }
}

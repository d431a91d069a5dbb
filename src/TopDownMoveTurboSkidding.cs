using UnityEngine;

public class TopDownMoveTurboSkidding : MonoBehaviour
{
    [SerializeField]
    protected TopDownMoveController controller;

    protected Rigidbody2D rigidbody;

    [Tooltip("X maps velocity in refactored range [0..1] (= [0..max]), Y maps the factor of the turbo accumulation, as it varies depending on speed")]
    [SerializeField]
    protected AnimationCurve skidTurboInfluence;

    protected float mCurrentTurbo;

    [Header("Turbo from skidding")]

    [Tooltip("Turbo applied when the turbo is loaded")]
    [SerializeField]
    protected float turboBurstImpulse = 3.5f;

    [Tooltip("How fast does the turbo fill at maximun factor (filled at 1.0f). For example, rate = 4, needs 0.25 seconds to fill")]
    [SerializeField]
    protected float turboFillRate = 0.4f;

    public State state
    {
        get;
        protected set;
    }

    public float currentTurbo
    {
        get
        {
            return mCurrentTurbo;
        }

        protected set
        {
            State previousState = state;
            // Once loaded, further filling is ignored, so the state stays Loaded and listeners are
            // not told again.
            if (value >= 1 && state == State.Loaded)
            {
                return;
            }

            mCurrentTurbo = Mathf.Clamp01(value);

            // Approximately lets a tiny positive remainder count as Empty.
            if (Mathf.Approximately(mCurrentTurbo, 0))
            {
                state = State.Empty;
            }
            else if (mCurrentTurbo < 1)
            {
                state = State.Loading;
            }
            else
            {
                state = State.Loaded;
            }

            if (previousState != state)
            {
                // Only a drop from Loaded discharges; dropping from Loading to Empty just resets
                // the gauge.
                bool decharge = state == State.Empty && previousState == State.Loaded;
                if (turboListeners != null)
                {
                    // Listeners get JustUsed instead of Empty for a discharge.
                    turboListeners(controller, decharge ? State.JustUsed : state);
                }

                if (decharge)
                {
                    controller.ApplyTurbo(controller.intendedDirection * turboBurstImpulse);
                }
            }
        }
    }

    public bool turboLoaded
    {
        get
        {
            return currentTurbo >= 1;
        }
    }

    public TurboEvent turboListeners;

    private void Start()
    {
        if (controller != null)
        {
            // The controller's rigidbody is cached once here; if it is still missing, Update keeps
            // the gauge at zero.
            rigidbody = controller.rigidbody;
        }
    }

    private void Update()
    {

        if (controller == null || !controller.skidding || rigidbody == null)
        {
            currentTurbo = 0;
            return;
        }

        Vector2 velocity = rigidbody.velocity;
        // Example: with rate 0.4 and a curve value of 1, the gauge fills in 2.5 seconds; a lower
        // curve value at that speed slows it.
        currentTurbo += turboFillRate * InGameTime.deltaTime * skidTurboInfluence.Evaluate(velocity.magnitude / controller.maxSpeed);
    }

    public enum State
    {
        Empty,
        Loading,
        Loaded,
        JustUsed
    }

    public delegate void TurboEvent(TopDownMoveController controller, State state);
}

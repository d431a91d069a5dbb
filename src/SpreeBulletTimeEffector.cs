/*
 * Eases the opposing army's time scale toward a value read from timeCurve at the killing spree's
 * current ratio. Start subscribes to the spree's ratio-changed event, finds the army opposing the
 * spree's player and records that army's time scale. Each ratio change sets a new target, and
 * Update moves the applied factor toward it using unscaled frame time, so the global time scale
 * does not alter the easing speed. OnDestroy unsubscribes and restores the recorded time scale.
 */
using UnityEngine;

public class SpreeBulletTimeEffector : MonoBehaviour
{
    [SerializeField]
    protected PlayerKillingSpree spree;

    [Tooltip("Manages how the intro/loop/outro behaves when the player is about to complete the spree")]
    [SerializeField]
    protected AnimationCurve timeCurve;

    protected Army oppossingArmy;

    [Tooltip("Change speed to adapt to the time factor desired")]
    [SerializeField]
    protected float changeSpeed = 1f;

    /// <summary>
    /// Factor last written to the army; it trails targetTimeScaleFactor until Update catches up.
    /// </summary>
    protected float timeScaleFactor = 1f;

    protected float targetTimeScaleFactor = 1f;

    /// <summary>
    /// While true, Update does nothing; UpdateTimeScale clears it whenever the new target differs
    /// from the current factor.
    /// </summary>
    protected bool scaleReached = true;

    protected float startingTimeScale = 1f;

    protected void Start()
    {
        if (spree != null)
        {
            spree.ratioChangedListeners += OnRatioChanged;
            PlayerActionManager player = spree.player;
            if (player != null)
            {
                oppossingArmy = Army.GetOpposingArmy(player.army);
            }
        }
        if (oppossingArmy != null)
        {
            startingTimeScale = oppossingArmy.timeScale;
        }
    }

    protected void OnDestroy()
    {
        if (spree != null)
        {
            spree.ratioChangedListeners -= OnRatioChanged;
        }
        if (oppossingArmy != null)
        {
            oppossingArmy.timeScale = startingTimeScale;
        }
    }

    protected void OnEnable()
    {
        // Snaps to the target so a re-enabled component resumes from the target and does not
        // replay an unfinished transition.
        timeScaleFactor = targetTimeScaleFactor;
    }

    protected void OnDisable()
    {
        if (oppossingArmy != null)
        {
            // Writes the target straight to the army so disabling never leaves it partway through
            // a transition.
            oppossingArmy.timeScale = targetTimeScaleFactor;
        }
    }

    protected void Update()
    {
        if (scaleReached || oppossingArmy == null)
        {
            return;
        }

        // Example: changeSpeed 1 and 0.02 unscaled seconds per frame give steps of 0.02, so a move
        // from 1 to 0.5 takes 25 frames, about half a second.
        timeScaleFactor = Mathf.MoveTowards(timeScaleFactor, targetTimeScaleFactor, changeSpeed * Time.unscaledDeltaTime);
        oppossingArmy.timeScale = timeScaleFactor;
        scaleReached = Mathf.Approximately(timeScaleFactor, targetTimeScaleFactor);
        if (scaleReached)
        {
            // Snaps to the exact target so a tiny float remainder cannot keep Update running.
            timeScaleFactor = targetTimeScaleFactor;
            oppossingArmy.timeScale = targetTimeScaleFactor;
        }
    }

    public void UpdateTimeScale(float ratio)
    {
        targetTimeScaleFactor = timeCurve.Evaluate(ratio);
        scaleReached = Mathf.Approximately(timeScaleFactor, targetTimeScaleFactor);
        if (scaleReached)
        {
            timeScaleFactor = targetTimeScaleFactor;
        }
    }

    protected void OnRatioChanged(PlayerKillingSpree spree, PlayerActionManager player)
    {
        UpdateTimeScale(spree.ratio);
    }
}

/*
 * Extends the prompt with a slider that shows progress towards cancelling, plus a skip hint whose
 * wording depends on whether a controller is in use.
 */
using UnityEngine;

public class PromptMappingKeyUI : PromptUI
{
    [Tooltip("This is updated as the player is going to cancel the prompt")]
    [SerializeField]
    protected UISlider cancelSlider;
    [Tooltip("Shows instructions about how to skip the prompt")]
    [SerializeField]
    protected UILabel skipLabel;

    protected bool mUsingController;
    public bool usingController
    {
        set
        {
            // The setter returns early for an unchanged value or a missing skipLabel; in the
            // second case the stored flag is not updated either.
            if (mUsingController == value)
            {
                return;
            }
            if (skipLabel == null)
            {
                return;
            }

            mUsingController = value;
            if (value)
            {
                skipLabel.text = Localization.Get("MAPPING_SKIP_LONG_PRESS");
            }
            else
            {
                skipLabel.text = Localization.Get("MAPPING_SKIP_PRESS");
            }
        }
    }

    void OnEnable()
    {
        // Forcing the flag to true first makes the next assignment a change, so the setter writes
        // the non-controller hint on every enable.
        mUsingController = true;
        usingController = false;
        UpdateProgress(0);
    }

    public void UpdateProgress(float progress)
    {
        if (cancelSlider == null)
        {
            return;
        }
        // Progress is clamped to 0..1, so 1.4 fills the slider and -0.2 empties it.
        cancelSlider.value = Mathf.Clamp01(progress);
    }
}

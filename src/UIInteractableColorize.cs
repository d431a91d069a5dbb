/*
 * Fades a set of UIWidget colours toward the colour that the watched interactable's current state
 * maps to. Update notices a state change, restarts the timer and lerps each widget from a stored
 * start colour to the target. When the timer reaches transitionTime_, the reached colours become
 * the start colours for the next fade. OnEnable applies the colour for the last seen state at
 * once, with no fade.
 */
using UnityEngine;

public class UIInteractableColorize : MonoBehaviour {
    [System.Serializable]
    public struct StateToColor {
        public UIInteractableComponent.State state;
        public Color color;

        public StateToColor(UIInteractableComponent.State state, Color color) {
            this.state = state;
            this.color = color;
        }
    }

    [SerializeField] protected UIInteractableComponent interactable;
    [SerializeField] protected float transitionTime_ = 0.15f;
    /// <summary>
    /// ColorForState returns the first entry whose state matches, so any later duplicate for the
    /// same state is ignored.
    /// </summary>
    [SerializeField] protected StateToColor[] statesToColors = new StateToColor[] {
        new StateToColor(UIInteractableComponent.State.Normal, Color.white),
        new StateToColor(UIInteractableComponent.State.Disabled, Color.gray),
        new StateToColor(UIInteractableComponent.State.Hover, new Color(0f, 0.95f, 0f)),
        new StateToColor(UIInteractableComponent.State.Selected, new Color(0f, 1f, 0f)),
        new StateToColor(UIInteractableComponent.State.Pressed, new Color(0f, 0.6f, 0f)),

    };
    [Tooltip("This will be updated")]
    [SerializeField] protected UIWidget[] widgets = new UIWidget[0];

    protected float currentTransitionTime;
    protected Color targetColor;
    protected Color[] initialWidgetColors = new Color[0];
    protected UIInteractableComponent.State currentState;

    void Awake() {
        // Start colours are indexed like widgets, so both arrays must keep the same length; this
        // one is sized only here.
        initialWidgetColors = new Color[widgets.Length];
    }

    void OnEnable() {
        UpdateColor(ColorForState(currentState), true);
    }

    void Reset() {
        if (interactable == null) {
            interactable = GetComponent<UIInteractableComponent>();
        }
        if (widgets.Length == 0) {
            widgets = GetComponents<UIWidget>();
        }
    }

    void Update() {
        if (interactable.state != currentState) {
            currentState = interactable.state;
            targetColor = ColorForState(currentState);
            currentTransitionTime = 0;
        }

        if (currentTransitionTime < transitionTime_) {
            // Unscaled time keeps the fade running while the game is paused, e.g. with timeScale
            // set to 0. The colour steps after the time advances, so the last step reaches the target.
            currentTransitionTime += Time.unscaledDeltaTime;
            // Example: with transitionTime_ 0.15 and a 0.05 s frame, the ratio is about 0.33. On
            // the last frame the ratio can pass 1, but Color.Lerp clamps it, so the widgets land
            // exactly on the target.
            StepColor(targetColor, currentTransitionTime / transitionTime_);

            if (currentTransitionTime >= transitionTime_) {
                // Recording the colours only once the fade ends keeps each fade's start point
                // fixed while it runs.
                SetInitialColors();
            }
        }
    }

    private Color ColorForState(UIInteractableComponent.State targetState) {
        for (int i = 0; i < statesToColors.Length; ++i) {
            if (statesToColors[i].state == targetState) {
                return statesToColors[i].color;
            }
        }
        // A state with no entry keeps the current target, so the colour stays where it is.
        return targetColor;
    }

    protected void UpdateColor(Color color, bool immediate = false) {
        targetColor = color;
        if (immediate) {
            // The immediate path jumps straight to the target with ratio 1 and stores it as the
            // new start colour.
            StepColor(targetColor, 1);
            SetInitialColors();
        }
    }

    private void StepColor(Color currentColor, float ratio) {
        for (int i = 0; i < widgets.Length; ++i) {
            UIWidget widget = widgets[i];
            widget.color = Color.Lerp(initialWidgetColors[i], currentColor, ratio);
        }
    }

    void SetInitialColors() {
        for (int i = 0; i < widgets.Length; ++i) {
            UIWidget widget = widgets[i];
            initialWidgetColors[i] = widget.color;
        }
    }
}

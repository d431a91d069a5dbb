/*
 * Turns directional input or submit presses into a step through a fixed count of option indexes,
 * wrapping or clamping at the ends. While in the Selected state it registers itself as its
 * controller's selector delegate. The controller then routes navigation to SelectNext, which
 * changes the index and returns the same component, so focus stays on it. Index changes notify
 * selectedListeners, and wrapping past either end also notifies endReachedListeners.
 */
using UnityEngine;

public class UIOptionsSelector : UIInteractableComponent, UINavigationSelectorInterface {

    public delegate void OnOptionSelected(UIOptionsSelector selector, int current);
    public OnOptionSelected selectedListeners;
    public OnOptionSelected endReachedListeners;

    [SerializeField]
    protected bool horizontal = true;

    public int numberOfOptions = 1;

    /// <summary>
    /// -1 means nothing chosen yet, so the first assignment of any valid index notifies
    /// selectedListeners.
    /// </summary>
    protected int mCurrentIndex = -1;

    [SerializeField]
    protected bool canCycle = true;

    public int currentIndex {

        get { return mCurrentIndex; }

        // With cycling, 3 options and a value of 3 gives 0, a value of -1 gives 2, and both fire
        // endReachedListeners with the raw value. Cycling with no options keeps the raw value.
        // Without cycling, 5 clamps to 2 and fires nothing if 2 is already current.
        set {

            if (value == currentIndex)
                return;

            int result = value;
            if (canCycle) {

                if (numberOfOptions > 0) {

                    bool notify = false;
                    if (result < 0) {

                        notify = true;
                        result = numberOfOptions - 1;
                    }
                    else if (result >= numberOfOptions) {

                        notify = true;
                        result = value % numberOfOptions;
                    }

                    if (notify) {
                        if (endReachedListeners != null)
                            endReachedListeners(this, value);
                    }
                }
            }
            else {

                result = Mathf.Clamp(result, 0, numberOfOptions - 1);
            }

            // Listeners run before the field is stored, so reading currentIndex inside them still
            // returns the old index.
            if (mCurrentIndex != result) {
                if (selectedListeners != null)
                    selectedListeners(this, result);
            }

            mCurrentIndex = result;
        }
    }

    protected bool isActive;

    protected int previousDirection;

    public UIControllerNavigable controller { get; set; }

    protected virtual void Awake() {

        ResetCenter();
        ResetBounds();
        UpdatePosition();

        SetState(State.Normal);
    }

    /// <summary>
    /// Returning to Normal releases the controller's delegate if this selector holds it.
    /// </summary>
    void OnDisable() {

        SetState(State.Normal);
    }

    /// <summary>
    /// Only the sign of the chosen axis matters. For example, x = -0.4 steps the index back by one,
    /// and any magnitude still moves a single option.
    /// </summary>
    public virtual bool SelectNext(Vector3 direction) {

        var coord = 0f;
        if (horizontal)
            coord = direction.x;
        else
            coord = direction.y;

        var positions = Mathf.CeilToInt(Mathf.Abs(coord));

        if (positions == 0)
            return false;

        var orientation = coord < 0f ? -1 : 1;
        previousDirection = orientation;
        currentIndex += orientation;
        return true;
    }

    /// <summary>
    /// Bypasses wrapping, clamping and every listener. The value is stored exactly as given.
    /// </summary>
    public void SelectIndexWithoutNotifying(int value) {

        mCurrentIndex = value;
    }

    public void OnSelect(bool selected) {

        SetState(selected ? State.Selected : State.Normal);
    }

    public void Previous() {

        --currentIndex;
    }

    public void Next() {

        ++currentIndex;
    }

    /// Changes the state of the interactable.
    public override void SetState(State newState) {

        state = newState;

        // Only Selected claims the controller's delegate. Every other state releases it when held.
        switch (state) {

            case State.Selected:
                EnableSelection();
                break;

            default:
                StopSelection();
                break;
        }
    }

    protected void EnableSelection() {

        if (controller != null)
            controller.selectorDelegate = this;
    }

    protected void StopSelection() {

        if (controller != null && controller.selectorDelegate == this)
            controller.selectorDelegate = null;
    }

    /// <summary>
    /// Uses the raw input, not the processed direction, and returns the current component, so the
    /// controller keeps focus here.
    /// </summary>
    public UIInteractableComponent SelectNext(UIInteractableComponent current, Vector2 direction,
        Vector2 rawDirection, out bool validSelection) {

        validSelection = SelectNext(rawDirection);
        return current;
    }

    public virtual UIInteractableComponent SelectContinuous(UIInteractableComponent selected,
        Vector2 rawDirection, out bool validSelection) {

        validSelection = false;
        return null;
    }

    public bool KeepTrackOfSelection() {

        return false;
    }

    public UIInteractableComponent OnSelectorEnabled(UIInteractableComponent selected,
        Vector2 selectionDirection) {

        return selected;
    }

    public void FetchComponents() {

    }

    public void OnItemSelected(UIControllerNavigable controller, UIInteractableComponent selected) {

        if (selected == this)
            controller.selectorDelegate = this;
        else if (controller.selectorDelegate == this)
            controller.selectorDelegate = null;
    }

    public override void SetSelected(bool selected) {

        SetState(selected ? State.Selected : State.Normal);
    }

    /// <summary>
    /// Submitting advances one option, wrapping or clamping like any other step.
    /// </summary>
    public override void Submit() {

        Next();
    }
}

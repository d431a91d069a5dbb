/*
 * Keeps the selected option of a grid inside a scroll view visible while a navigation controller
 * moves through it. On Start it subscribes to the parent UIControllerNavigable. Whenever the
 * controller selects this object or a direct child of the grid, it takes over as the controller's
 * selector delegate and assigns selectedWidget. That setter tests the widget's edges against the
 * panel and stores a target offset in movementPending. LateUpdate then eases the scroll view
 * toward that offset. Directional input arriving through SelectNext and OnSelectorEnabled is
 * resolved by a SelectionHelper built from the grid's children, using positions refreshed just
 * before each query.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIOptionsScroller : MonoBehaviour, UINavigationSelectorInterface {

    /// <summary>
    /// Each flag set means the panel reports the midpoint of that edge of the widget as visible.
    /// Full combines all four edges and None means no edge was visible.
    /// </summary>
    [System.Flags]
    public enum VisibilityTestResult {

        None = 0,

        Bottom = 1 << 1,

        Left = 1 << 2,

        Top = 1 << 3,

        Right = 1 << 4,

        Full = Bottom | Left | Top | Right
    }

    [Tooltip("Scroll view with the items")]
    [SerializeField]
    protected UIScrollView scrollView;

    [Tooltip("Grid with the items inside, used to know exact positions of the options")]
    [SerializeField]
    protected UIGrid grid;

    [Tooltip("Select horizontally or vertically?")]
    [SerializeField]
    protected bool horizontal;

    [Tooltip("Scrolling speed, although it depends on the distance to the target position")]
    [SerializeField]
    protected float scrollSpeed = 1f;

    [Tooltip("Minimun amount of seconds that must pass before scrolling again")]
    [SerializeField]
    protected float minTimeBetweenScrolls = 0.2f;

    [Tooltip("Scroll to the center, instead of allowing offsets to either side?")]
    [SerializeField]
    protected bool scrollCentered;

    /// Tracks when allow scrolling again, based on the last scroll.
    protected float nextScrollTime;

    /// Stores the camera selection, to check when it changes.
    protected GameObject lastCameraSelected;

    /// MonoBehaviour to use as the currently selected widget.
    protected UIInteractableComponent mSelectedWidget;

    /// <summary>
    /// Assigning a widget decides whether and how to scroll. A first selection, with no previous
    /// widget, only scrolls through ScrollToWidget. Later selections scroll only when the widget is
    /// not fully visible.
    /// </summary>
    public UIInteractableComponent selectedWidget {

        get { return mSelectedWidget; }

        protected set {

            // After this block and the one below, the flag ends true whenever a non-null widget is
            // assigned with a scroll view present. Assigning a different value with no widget or
            // no scroll view leaves it false. Assigning null when the field is already null leaves
            // it unchanged.
            if (mSelectedWidget == value) {
                if (value != null)
                    overrideControllerSelection = true;
            }
            else {
                overrideControllerSelection = false;
            }

            // The old widget's position must be read before the field is overwritten, because the
            // fallback shift below uses the distance between the old and new widgets.
            var previousSelectedWidgetPosition = Vector3.zero;
            var hasPreviousSelectedWidget = false;
            if (mSelectedWidget != null) {

                hasPreviousSelectedWidget = true;
                previousSelectedWidgetPosition = mSelectedWidget.transform.position;
            }
            mSelectedWidget = value;
            if (mSelectedWidget == null || scrollView == null)
                return;

            overrideControllerSelection = true;
            // Visibility uses the component's own position and bounds. ScrollToWidget instead uses
            // the transform position and the UIWidget bounds.
            var selectedWidgetPosition = mSelectedWidget.position;

            var visibility = IsVisibleByPanel(scrollView.panel, selectedWidgetPosition,
                mSelectedWidget.bounds);
            if (hasPreviousSelectedWidget) {
                if (visibility != VisibilityTestResult.Full) {

                    if (ScrollToWidget(selectedWidget, visibility))
                        nextScrollTime = Time.unscaledTime + minTimeBetweenScrolls;
                    else {

                        // Here ScrollToWidget can only have returned false for a missing panel,
                        // since the widget, the scroll view and a non-Full visibility were already
                        // checked. The fallback runs at most once per cooldown.
                        if (nextScrollTime <= Time.unscaledTime) {

                            if (lastCameraSelected != mSelectedWidget.gameObject) {

                                if (UICamera.selectedObject != null)
                                    lastCameraSelected = UICamera.selectedObject;

                                nextScrollTime = 0f;
                            }

                            // Only the vertical distance between the old and new widget is
                            // applied, directly and without easing.
                            var unshiftedMovement = previousSelectedWidgetPosition - selectedWidgetPosition;
                            unshiftedMovement.x = 0f;

                            scrollView.MoveAbsolute(unshiftedMovement);
                            nextScrollTime = Time.unscaledTime + minTimeBetweenScrolls;
                        }
                    }
                }
            }
            else if (ScrollToWidget(selectedWidget, visibility)) {
                nextScrollTime = Time.unscaledTime + minTimeBetweenScrolls;
            }
        }
    }

    /// <summary>
    /// Offset still to be applied to the scroll view. ScrollToWidget replaces it rather than adding
    /// to it, and LateUpdate consumes it.
    /// </summary>
    protected Vector3 movementPending;

    protected GARNOVO.UI.SelectionHelper selectionHelper;

    /// <summary>
    /// SelectNext ignores input unless this is true, so navigation only runs after the setter has
    /// accepted a widget.
    /// </summary>
    protected bool overrideControllerSelection;

    protected UIControllerNavigable parentController;

    /// <summary>
    /// The listener must be removed in OnDestroy. The serialized horizontal value is replaced by
    /// what the scroll view allows.
    /// </summary>
    protected void Start () {

        parentController = GetComponentInParent<UIControllerNavigable>();
        if (parentController != null)
            parentController.selectionListeners += OnControllerSelectedItem;

        FetchInteractableCandidates();

        if (scrollView != null) {

            scrollView.ResetPosition();

            // Navigation is horizontal when the view scrolls horizontally, or when it scrolls in
            // neither direction.
            horizontal = scrollView.canMoveHorizontally;
            if (!horizontal)
                horizontal = !scrollView.canMoveVertically;
        }
    }

    /// <summary>
    /// Unsubscribing stops the parent controller from invoking this component after it is
    /// destroyed.
    /// </summary>
    protected void OnDestroy() {

        if (parentController != null)
            parentController.selectionListeners -= OnControllerSelectedItem;
    }

    /// <summary>
    /// Item that was selected just before focus entered this scroller. It is the starting point for
    /// OnSelectorEnabled.
    /// </summary>
    protected UIInteractableComponent startingElement;

    /// <summary>
    /// Unity calls OnEnable before Start, so on the first enable the helper does not exist yet and
    /// only the scroll view reset takes effect.
    /// </summary>
    protected void OnEnable() {

        UpdateInteractablesPosition();

        if (scrollView != null)
            scrollView.ResetPosition();
    }

    /// <summary>
    /// The step grows with the remaining distance. With scrollSpeed 1, a pending (0,100,0) and a
    /// 0.016 s frame, the coefficient is 101 and the view moves about 1.6 units. Near the end it
    /// moves at roughly scrollSpeed units per second. Unscaled time keeps it scrolling while
    /// Time.timeScale is zero.
    /// </summary>
    protected void LateUpdate() {

        var magnitude = movementPending.magnitude;
        var allowMovement = magnitude * magnitude > float.Epsilon;
        if (!allowMovement)
            return;

        var speedCoef = scrollSpeed * (1f + magnitude);
        var move = Vector3.MoveTowards(movementPending, Vector3.zero, Time.unscaledDeltaTime * speedCoef);
        scrollView.MoveAbsolute(movementPending - move);
        movementPending = move;

        // Once the remainder is within float.Epsilon, that tiny leftover is passed to
        // MoveRelative.
        if (movementPending.sqrMagnitude <= float.Epsilon)
            scrollView.MoveRelative(movementPending);
    }

    /// <summary>
    /// The helper compares cached positions, so callers refresh them before navigating because
    /// scrolling moves the items.
    /// </summary>
    public void UpdateInteractablesPosition() {

        if (selectionHelper == null || selectionHelper.candidates == null)
            return;

        for (int i = 0; i < selectionHelper.candidates.Count; i++) {

            var component = selectionHelper.candidates[i];
            component.UpdatePosition();
        }
    }

    /// <summary>
    /// Checks if the widget is visible for the panel.
    /// </summary>
    /// <param name="panel">Panel to test.</param>
    /// <param name="position">The position of the element in world space.</param>
    /// <param name="bounds">The local bounds of the element.</param>
    /// <returns>The visibility of the widget.</returns>
    protected VisibilityTestResult IsVisibleByPanel(UIPanel panel, Vector3 position, Bounds bounds) {

        // In centred mode every widget counts as not visible, so each selection recomputes the
        // scroll toward the panel centre.
        if (scrollCentered)
            return VisibilityTestResult.None;

        // Local extents are scaled by the panel transform into world units. For a widget at (0,0)
        // with world extents (50,20), the points tested are (-50,0), (50,0), (0,20) and (0,-20).
        var worldExtents = panel.transform.TransformVector(bounds.extents);

        var maxCorner = position + worldExtents;
        var minCorner = position - worldExtents;

        var cachedCenter = (maxCorner + minCorner) * 0.5f;
        var centerRight  = new Vector3(maxCorner.x, cachedCenter.y, cachedCenter.z);
        var centerLeft   = new Vector3(minCorner.x, cachedCenter.y, cachedCenter.z);
        var centerTop    = new Vector3(cachedCenter.x, maxCorner.y, cachedCenter.z);
        var centerBottom = new Vector3(cachedCenter.x, minCorner.y, cachedCenter.z);

        var result = VisibilityTestResult.None;

        if (panel.IsVisible(centerLeft))
            result |= VisibilityTestResult.Left;

        if (panel.IsVisible(centerRight))
            result |= VisibilityTestResult.Right;

        if (panel.IsVisible(centerBottom))
            result |= VisibilityTestResult.Bottom;

        if (panel.IsVisible(centerTop))
            result |= VisibilityTestResult.Top;

        return result;
    }

    /// <summary>
    /// Returns false without touching movementPending when the widget is fully visible or the
    /// widget, scroll view or panel is missing. Otherwise it stores a world-space offset that lines
    /// the hidden edge up with the matching panel edge, or the centre with the panel centre, and
    /// returns true.
    /// </summary>
    protected bool ScrollToWidget(UIInteractableComponent widget_, VisibilityTestResult visibility) {

        if (visibility == VisibilityTestResult.Full)
            return false;

        if (widget_ == null || scrollView == null)
            return false;

        var panel = scrollView.panel;
        if (panel == null)
            return false;

        var worldCenter = widget_.transform.position;
        var offset = Vector3.zero;

        var panelTransform = panel.transform;
        var rectWidget = widget_.GetComponent<UIWidget>();

        // Without a UIWidget the bounds have zero size, so the widget's centre alone is aligned to
        // the panel edge.
        var bounds = new Bounds();
        if (rectWidget != null)
            bounds = rectWidget.CalculateBounds();

        const VisibilityTestResult verticalMask = VisibilityTestResult.Bottom |
            VisibilityTestResult.Top;

        const VisibilityTestResult horizontalMask = VisibilityTestResult.Left |
            VisibilityTestResult.Right;

        // When neither horizontal edge is visible, the side facing the panel is marked visible. A
        // widget left of corner 0 (the lower-left corner) is marked Right, which sends the Left
        // branch below to align with the panel's left edge.
        if ((visibility & horizontalMask) == 0) {

            if (worldCenter.x < panel.worldCorners[0].x)
                visibility |= VisibilityTestResult.Right;
            else
                visibility |= VisibilityTestResult.Left;
        }

        if ((visibility & verticalMask) == 0) {

            if (worldCenter.y < panel.worldCorners[0].y)
                visibility |= VisibilityTestResult.Top;
            else
                visibility |= VisibilityTestResult.Bottom;
        }

        if (!scrollCentered) {

            // Example: a widget centred at y 120 with a world height of 40, under a panel top of
            // 100, moves worldCenter to 160.0001 and leaves a pending y of about -60.
            if ((visibility & VisibilityTestResult.Top) != VisibilityTestResult.Top) {

                worldCenter += panelTransform.TransformVector(bounds.size.y * Vector3.up) +
                    0.0001f * Vector3.up;
                offset.y = panel.worldCorners[2].y;
            }
            else if ((visibility & VisibilityTestResult.Bottom) != VisibilityTestResult.Bottom) {

                worldCenter -= panelTransform.TransformVector(bounds.size.y * Vector3.up) -
                    0.0001f * Vector3.up;
                offset.y = panel.worldCorners[0].y;
            }
            else {

                // With both vertical edges visible, worldCenter.y takes offset.y (still 0), so the
                // pending vertical movement is zero.
                worldCenter.y = offset.y;
            }

            if ((visibility & VisibilityTestResult.Left) != VisibilityTestResult.Left) {

                worldCenter -= panelTransform.TransformVector(bounds.size.x * Vector3.right) -
                    0.0001f * Vector3.right;
                offset.x = panel.worldCorners[0].x;
            }
            else if ((visibility & VisibilityTestResult.Right) != VisibilityTestResult.Right) {

                worldCenter += panelTransform.TransformVector(bounds.size.x * Vector3.right) +
                    0.0001f * Vector3.right;
                offset.x = panel.worldCorners[2].x;
            }
            else {

                // Same as the vertical case: both edges visible gives zero horizontal movement.
                worldCenter.x = offset.x;
            }
        }
        else {

            // Centred mode moves the widget's pivot onto the midpoint of the panel's lower-left
            // and upper-right corners.
            worldCenter = widget_.transform.position;
            offset = (panel.worldCorners[0] + panel.worldCorners[2]) * 0.5f;
        }

        movementPending = offset - worldCenter;
        var canMoveHorizontally = scrollView.canMoveHorizontally;
        var canMoveVertically = scrollView.canMoveVertically;
        // An axis the scroll view cannot move along is dropped, so LateUpdate never pushes it.
        if (!canMoveVertically)
            movementPending.y = 0f;
        if (!canMoveHorizontally)
            movementPending.x = 0f;
        return true;
    }

    /// <summary>
    /// Moves between grid items along the scroller's single axis. It returns the unchanged
    /// selection while the setter has not accepted a widget, or when the input has no component on
    /// that axis.
    /// </summary>
    public UIInteractableComponent SelectNext(UIInteractableComponent selected, Vector2 direction,
        Vector2 rawDirection, out bool validSelection) {

        validSelection = false;
        if (!overrideControllerSelection)
            return selected;

        if (selectionHelper == null || selectionHelper.candidates == null ||
            selectionHelper.candidates.Count == 0)
            FetchInteractableCandidates();

        var coord = 0f;
        if (horizontal)
            coord = direction.x;
        else
            coord = direction.y;

        // Any non-zero axis value gives at least one step, for example 0.3 becomes 1 and -1.7
        // becomes 2. Only zero stops here.
        var positions = Mathf.CeilToInt(Mathf.Abs(coord));

        if (positions == 0)
            return selected;

        UpdateInteractablesPosition();
        var selectedBehaviour = selectionHelper.SelectNext(selected, direction,
            false, false, out validSelection);
        // The helper's out flag is used inverted. OnSelectorEnabled likewise discards a result for
        // which the helper reports true.
        validSelection = !validSelection;
        return selectedBehaviour;
    }

    /// Selects the next element in a continuous navigation (no key pressed change).
    public UIInteractableComponent SelectContinuous(UIInteractableComponent selected, Vector2 rawDirection,
        out bool validSelection) {

        // Continuous input is never handled by this selector.
        validSelection = false;
        return null;
    }

    public bool KeepTrackOfSelection() {

        return false;
    }

    /// <summary>
    /// Runs when focus enters the scroller. It rebuilds the candidates and picks an entry item from
    /// the direction of travel, then assigns it to selectedWidget so the scroll follows.
    /// </summary>
    public UIInteractableComponent OnSelectorEnabled(UIInteractableComponent selected,
        Vector2 direction) {

        FetchInteractableCandidates();

        if (direction.sqrMagnitude <= float.Epsilon)
            return selected;

        var coord = 0f;
        if (horizontal)
            coord = direction.x;
        else
            coord = direction.y;

        var positions = Mathf.CeilToInt(Mathf.Abs(coord));

        if (positions == 0)
            return selected;

        UpdateInteractablesPosition();
        UIInteractableComponent chosenBehaviour = null;
        // When the previous item lies outside this grid, the first candidate on the side opposite
        // to the movement is taken. For example, moving down picks from the side opposite Down.
        if (!selectionHelper.ContainsInteractable(startingElement)) {

            var orientation = DirectionUtilities.VectorToDirectionStrict(direction, 0f);
            var opposite = DirectionUtilities.GetOpposite(orientation);
            chosenBehaviour = selectionHelper.SelectFirst(opposite, false);
        }
        else {

            bool validSelection;
            chosenBehaviour = selectionHelper.SelectNext(startingElement, direction,
                false, false, out validSelection);
            // A result the helper reports true for is dropped, so the current selection is kept by
            // the fallback below.
            if (validSelection)
                chosenBehaviour = null;
        }

        if (chosenBehaviour == null)
            chosenBehaviour = selected;
        selectedWidget = chosenBehaviour;
        return chosenBehaviour;
    }

    public void FetchComponents() {

        FetchInteractableCandidates();
    }

    /// <summary>
    /// Claims the controller's delegate for this object or any direct child of the grid. The claim
    /// is released only if this scroller currently holds it.
    /// </summary>
    public void OnItemSelected(UIControllerNavigable controller,
        UIInteractableComponent selected) {

        if (selected != null && (selected.gameObject == gameObject || selected.transform.parent == grid.transform)) {

            selectedWidget = selected;
            controller.selectorDelegate = this;
        }
        else if (controller.selectorDelegate == this) {

            controller.selectorDelegate = null;
        }
    }

    /// <summary>
    /// Subscribed in Start. It also records the previously selected item, which OnSelectorEnabled
    /// starts from.
    /// </summary>
    public void OnControllerSelectedItem(UIControllerNavigable controller,
        UIInteractableComponent selected, UIInteractableComponent previous) {

        if (selected != null && (selected.gameObject == gameObject || selected.transform.parent == grid.transform)) {

            startingElement = previous;
            selectedWidget = selected;
            controller.selectorDelegate = this;
        }
        else if (controller.selectorDelegate == this) {

            controller.selectorDelegate = null;
        }
    }

    /// <summary>
    /// Fetches the interactable candidates inside the grid.
    /// </summary>
    protected void FetchInteractableCandidates() {

        if (grid == null)
            return;

        // GetComponentsInChildren also returns components on the grid's own object, and those are
        // removed below so only its items remain.
        var components = new List<UIInteractableComponent>();
        grid.GetComponentsInChildren(components);

        var gridTransform = grid.transform;
        for (int i = 0; i < components.Count; i++) {

            var component = components[i];
            if (component.transform == gridTransform) {

                components.RemoveAt(i);
                // The index steps back so the element shifted into the removed slot is not
                // skipped.
                i--;
                continue;
            }

            component.UpdatePosition();
        }

        // The helper is created once and afterwards only given a new candidate list.
        if (selectionHelper == null)
            selectionHelper = new GARNOVO.UI.SelectionHelper(components);
        else
            selectionHelper.UpdateCandidates(components);
    }

}

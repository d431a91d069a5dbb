/*
 * Turns navigation input into a gradual scroll of a scroll view, one axis at a time. SelectNext
 * and SelectContinuous add input, opposite in sign and scaled by displacementFactor, to
 * movementPending; LateUpdate drains it toward zero and hands the drained part to the scroll view.
 * CanScroll reads the scroll bar on the active axis so that input pointing past an end is refused
 * and pending movement is dropped. When this item is selected, OnItemSelected makes it the
 * controller's selector delegate, and every selection call returns the selected item unchanged.
 */
using UnityEngine;

public class UIScrollableComponent : UIInteractableComponent, UINavigationSelectorInterface {

	[Tooltip("Scroll view with the items"), SerializeField]
	protected UIScrollView scrollView;
	[Tooltip("Select horizontally or vertically?"), SerializeField]
	protected bool horizontal;

	[Tooltip("Factors the amount of movement desired by the player"), SerializeField]
	protected float displacementFactor = 0.15f;
	[Tooltip("Scrolling speed, although it depends on the distance to the target position"), SerializeField]
	protected float scrollSpeed = 1.0f;

	protected Vector3 movementPending;

	private void Start() {
		if (scrollView != null) {
			scrollView.ResetPosition();
		}
	}

	protected override void OnEnable() {
		if (scrollView != null) {
			scrollView.ResetPosition();
			// horizontal is false only when the view can move vertically but not horizontally; a
			// view that can move on neither axis counts as horizontal.
			horizontal = scrollView.canMoveHorizontally;
			if (!horizontal) {
				horizontal = !scrollView.canMoveVertically;
			}
		}
	}

	private void LateUpdate() {
		float magnitude = movementPending.magnitude;
		// Written as a negated comparison, so a NaN magnitude also returns early.
		if (!(magnitude * magnitude > float.Epsilon)) {
			return;
		}

		// Farther targets scroll faster, e.g. scrollSpeed 1 and 0.3 pending gives 1.3 units per
		// second, so 0.026 at a 0.02 s frame.
		float speed = scrollSpeed * (1.0f + magnitude);
		Vector3 left = Vector3.MoveTowards(movementPending, Vector3.zero, Time.unscaledDeltaTime * speed);
		// movementPending minus left is the slice consumed this frame, so the view moves by
		// exactly what was drained.
		scrollView.MoveAbsolute(movementPending - left);
		movementPending = left;
		ClampMovement(ref movementPending);

		if (movementPending.sqrMagnitude <= float.Epsilon) {
			scrollView.MoveRelative(movementPending);
		}
	}

	private void ClampMovement(ref Vector3 newMovement) {
		// Pending movement has the opposite sign of the input, so it is negated back to the
		// input's direction before the end check; only x and y are checked.
		if (CanScroll(-newMovement)) {
			return;
		}
		newMovement = GARNOVO.Math.Constants.V3_ZERO;
	}

	public UIInteractableComponent SelectNext(UIInteractableComponent selected, Vector2 direction, Vector2 rawDirection, out bool validSelection) {
		return SelectContinuous(selected, rawDirection, out validSelection);
	}

	public UIInteractableComponent SelectContinuous(UIInteractableComponent selected, Vector2 rawDirection, out bool validSelection) {
		// validSelection is false when the bar is already at the end the input points to.
		validSelection = CanScroll(rawDirection);
		if (!validSelection) {
			return selected;
		}

		float displacement = 0.0f;
		if (horizontal) {
			displacement = rawDirection.x;
			rawDirection.y = 0.0f;
		} else {
			displacement = rawDirection.y;
			rawDirection.x = 0.0f;
		}

		// Zero only when the active axis component is exactly 0; any nonzero value, even 0.01,
		// gives 1.
		int direction = Mathf.CeilToInt(Mathf.Abs(displacement));
		if (direction == 0) {
			return selected;
		}

		// The off-axis component was zeroed above, so only one axis changes, e.g. x input 1 with
		// factor 0.15 subtracts 0.15 from movementPending.x.
		movementPending.x -= rawDirection.x * displacementFactor;
		movementPending.y -= rawDirection.y * displacementFactor;
		ClampMovement(ref movementPending);
		return selected;
	}

	protected bool CanScroll(Vector2 direction) {
		UIProgressBar bar = scrollView.horizontalScrollBar;
		if (!horizontal) {
			bar = scrollView.verticalScrollBar;
		}
		// A view without a bar on this axis is never blocked.
		if (bar == null) {
			return true;
		}

		if (horizontal) {
			if (direction.x < 0.0f && bar.value <= 0.0f) {
				return false;
			}  else if (direction.x > 0.0f && bar.value >= 1.0f) {
				return false;
			}
		} else  {
			// The vertical test is inverted against the horizontal one: negative y stops at value
			// 1 and positive y stops at value 0.
			if (direction.y < 0.0f && bar.value >= 1.0f) {
				return false;
			} else if (direction.y > 0.0f && bar.value <= 0.0f) {
				return false;
			}
		}
		return true;
	}

	public bool KeepTrackOfSelection() {
		return false;
	}

	// From here down, needed to make this object a valid UINavigationSelectorInterface.
	public UIInteractableComponent OnSelectorEnabled(UIInteractableComponent selected, Vector2 direction) {
		return selected;
	}

	public void FetchComponents() { }

	public void OnItemSelected(UIControllerNavigable controller, UIInteractableComponent selected) {
		// Claims the delegate when selected and releases it only if it still holds it, so another
		// selector's claim is kept.
		if (selected == this) {
			controller.selectorDelegate = this;
		} else if (controller.selectorDelegate == this) {
			controller.selectorDelegate = null;
		}
	}

	public override void SetSelected(bool selected) {
	}

}

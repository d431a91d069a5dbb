/*
 * Drives a slider from navigation input and from pointer presses or drags inside an area widget.
 * SelectNext turns axis input into either timed discrete steps or continuous motion, depending on
 * the slider's step count. Pointer input arrives through the static UICamera press and drag
 * events, which are hooked in Awake and released in OnDestroy. The pointer position is mapped to a
 * 0..1 fraction of the area's world bounds, oriented by the fill direction.
 */
using GARNOVO.Math;
using UnityEngine;

public class UISliderSelector : UIOptionsSelector {

	[SerializeField]
	protected UISlider slider;
	[SerializeField]
	protected UIWidget sliderAreaWidget;
	protected Bounds areaBounds;

	[SerializeField]
	protected float changeSpeed = 0.5f;
	[SerializeField]
	protected float timeBeforeSteps = 0.25f;
	protected float nextStepTime;

	protected override void Awake() {
		base.Awake();

		UICamera.onPress += OnCameraPressed;
		UICamera.onDrag += OnCameraDragged;
	}

	protected override void OnEnable() {
		// CalculateBounds is local to the widget, so min and max are scaled by lossyScale and
		// offset by the world position to compare with UICamera.lastWorldPosition; rotation is not
		// applied, and the bounds are recomputed only on enable.
		areaBounds = sliderAreaWidget.CalculateBounds();
		Vector3 min = sliderAreaWidget.transform.position + Vector3.Scale(areaBounds.center - areaBounds.extents, sliderAreaWidget.transform.lossyScale);
		Vector3 max = sliderAreaWidget.transform.position + Vector3.Scale(areaBounds.center + areaBounds.extents, sliderAreaWidget.transform.lossyScale);
		areaBounds.SetMinMax(min, max);

		base.OnEnable();
	}

	protected void OnDestroy() {
		UICamera.onPress -= OnCameraPressed;
		UICamera.onDrag -= OnCameraDragged;
	}

	private void Reset() {
		if (slider == null) {
			slider = GetComponent<UISlider>();
		}
		if (slider != null && sliderAreaWidget == null) {
			sliderAreaWidget = slider.backgroundWidget;
			if (sliderAreaWidget == null) {
				sliderAreaWidget = slider.foregroundWidget;
			}
		}
	}

	public override bool SelectNext(Vector3 direction) {
		if (slider == null) {
			return false;
		}

		float displacement = 0.0f;
		if (horizontal) {
			displacement = direction.x;
		} else {
			displacement = direction.y;
		}

		int direction1 = Mathf.CeilToInt(Mathf.Abs(displacement));
		if (direction1 == 0) {
			// Resetting the timer on released input lets the next press step at once.
			nextStepTime = Time.unscaledTime;
			return false;
		}
		// E.g. 0.4 rounds to 0 and 0.6 to 1.
		this.previousDirection = Mathf.RoundToInt(displacement);
		UpdateSlider(displacement);
		return true;
	}

	public override UIInteractableComponent SelectContinuous(UIInteractableComponent selected, Vector2 rawDirection, out bool validSelection) {
		validSelection = SelectNext(rawDirection);
		return selected;
	}

	protected void UpdateSlider(float offset) {
		int steps = slider.numberOfSteps;
		// Stepped slider: each step is 1/(steps-1), e.g. 5 steps give 0.25, repeated at most once
		// per timeBeforeSteps while input is held.
		if (steps > 1) {
			if (nextStepTime > Time.unscaledTime) {
				return;
			}
			nextStepTime = Time.unscaledTime + timeBeforeSteps;
			slider.value += (offset < 0.0f ? -1.0f : 1.0f) / (steps - 1);
		} else {
			// Continuous slider: full input at changeSpeed 0.5 moves 0.5 per second of unscaled
			// time.
			slider.value += offset * Time.unscaledDeltaTime * changeSpeed;
		}
	}

	private void OnCameraPressed(GameObject go, bool state) {
		if (!state)
			return;
		// A press counts as a zero-length drag, so tapping jumps the slider to that point.
		OnCameraDragged(go, Constants.V2_ZERO);
	}

	private void OnCameraDragged(GameObject go, Vector2 delta) {
		// The UICamera events are static and reach every instance, so inactive selectors ignore
		// them.
		if (!isActiveAndEnabled || sliderAreaWidget == null)
			return;

		Vector3 value = UICamera.lastWorldPosition;
		if (!areaBounds.Contains(value))
			return;

		value -= areaBounds.min;
		// Fraction across the area, e.g. 30% along x gives 0.3, and RightToLeft turns that into
		// 0.7.
		Vector2 rate = new Vector2(value.x / areaBounds.size.x, value.y / areaBounds.size.y);

		float progress = 0.0f;
		switch (slider.fillDirection) {
			case UIProgressBar.FillDirection.BottomToTop:
				progress = rate.y;
				break;
			case UIProgressBar.FillDirection.TopToBottom:
				progress = 1.0f - rate.y;
				break;
			case UIProgressBar.FillDirection.LeftToRight:
				progress = rate.x;
				break;
			case UIProgressBar.FillDirection.RightToLeft:
				progress = 1.0f - rate.x;
				break;
		}
		slider.value = progress;
	}

}

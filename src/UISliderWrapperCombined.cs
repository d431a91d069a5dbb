/*
 * Runs the parent's cycle-and-target animation on an NGUI slider, a Unity UI Slider, or both at
 * once, with both sharing cyclesLeft and targetValue. Value changes on the Unity slider during
 * animation are made with its onValueChanged listeners swapped out, so only the first setter nudge
 * and ResetValue notify them.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISliderWrapperCombined : UISliderWrapper {
	[Tooltip("This slider (Unity UI) will be updated progressively"), SerializeField]
	protected Slider slider_UGUI;

	/// <summary>
	/// Stands in for onValueChanged while animating, so no listener is called.
	/// </summary>
	private Slider.SliderEvent emptyEvent = new Slider.SliderEvent();
	
	public override float value {
		get {
			// The NGUI slider takes precedence when both are assigned.
			if (slider != null) {
				return slider.value;
			} else if (slider_UGUI != null) {
				return slider_UGUI.value;
			}
			return 0.0f;
		}
		set {
			if (slider_UGUI != null) {
				slider_UGUI.value = Mathf.MoveTowards(slider_UGUI.value, value, 0.001f);
			}
			if (slider != null) {
				slider.Set(Mathf.MoveTowards(slider.value, value, 0.001f), true);
			}
			SetValue(value);
		}
	}

	private void Update() {
		bool completedAll = true;
		if (slider != null) {
			float sliderValue = slider.value;
			if (cyclesLeft != 0) {
				bool positive = cyclesLeft > 0;
				bool endCycle = UpdateValue(ref sliderValue, positive ? 1.0f : 0.0f);
				if (endCycle) {
					sliderValue = positive ? 0.0f : 1.0f;
					cyclesLeft += positive ? -1 : 1;
				}
				completedAll = false;
			} else {
				completedAll = UpdateValue(ref sliderValue, targetValue);
			}
			slider.Set(sliderValue, false);
		}
		
		if (slider_UGUI != null) {
			float sliderValue = slider_UGUI.value;
			if (cyclesLeft != 0) {
				bool positive = cyclesLeft > 0;
				// UpdateValue clears firstUpdateIsImmediate on its first call, so with both
				// sliders only the NGUI one jumps on the first update.
				bool endCycle = UpdateValue(ref sliderValue, positive ? 1.0f : 0.0f);
				if (endCycle) {
					sliderValue = positive ? 0.0f : 1.0f;
					// With both sliders assigned, the NGUI block has already counted the cycle.
					if (slider == null) cyclesLeft += positive ? -1 : 1;
				}
				completedAll = false;
			} else {
				// With both sliders, this result replaces the NGUI one in deciding when to
				// disable.
				completedAll = UpdateValue(ref sliderValue, targetValue);
			}
			Slider.SliderEvent tempEvent = slider_UGUI.onValueChanged;
			slider_UGUI.onValueChanged = emptyEvent;
			slider_UGUI.value = sliderValue;
			slider_UGUI.onValueChanged = tempEvent;
		}
		
		if (completedAll) {
			enabled = false;
		}
	}

	public override void ResetValue(float value) {
		if (slider_UGUI != null) {
			// Unlike the NGUI value, this one is set before clamping and goes through the normal
			// setter, so its listeners fire.
			slider_UGUI.value = value;
		}
		base.ResetValue(value);
	}

}

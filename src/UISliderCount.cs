/*
 * Mirrors a slider's value into a label, optionally mapping it through a delegate's range. Update
 * reformats only when the slider value has changed, and OnEnable rebuilds the format string from
 * decimalPlaces and refreshes once.
 */
using UnityEngine;

public class UISliderCount : MonoBehaviour {

	[SerializeField]
	protected UISlider slider;
	[SerializeField]
	protected UILabel label;
	[SerializeField]
	protected bool integerNumbers;
	[SerializeField]
	protected uint decimalPlaces = 2;
	protected string formatString;
	[SerializeField]
	protected string suffix;
	protected float lastValue;

	[HideInInspector]
	public Component componentDelegate;
	public UISliderCountInterface sliderDelegate;

	private void OnEnable() {
		if (sliderDelegate == null) {
			// Falls back to the inspector component, which gives null if it doesn't implement the
			// interface.
			sliderDelegate = componentDelegate as UISliderCountInterface;
		}
		// decimalPlaces 2 builds "{0:F2}", so 0.5 shows "0.50".
		formatString = "{0:F" + decimalPlaces + "}";
		UpdateValue();
	}

	private void Reset() {
		if (slider == null) {
			slider = GetComponent<UISlider>();
		}
		if (label == null) {
			label = GetComponent<UILabel>();
		}
	}

	private void Update() {
		if (slider == null)
			return;

		if (Mathf.Approximately(slider.value, lastValue)) {
			return;
		}
		UpdateValue();
	}

	public void UpdateValue() {
		if (label == null)
			return;

		// With no slider the raw value is 0, and the delegate still gets a null slider.
		lastValue = 0.0f;
		if (slider != null) {
			lastValue = slider.value;
		}
		float value = lastValue;
		if (sliderDelegate != null) {
			value = sliderDelegate.SliderValueRange(slider).Lerp(lastValue);
		}

		if (integerNumbers) {
			// Rounds to the nearest whole number, e.g. 2.6 shows as 3.
			label.text = StringUtils.DistanceIntToString(Mathf.RoundToInt(value), suffix);
		} else {
			label.text = string.Format(formatString, value);
		}
	}
}

/*
 * Animates a slider toward a target value over unscaled time. SetValue splits values outside 0..1
 * into whole cycles plus a fractional target and enables the component; Update first runs each
 * cycle to the end and wraps, then eases to the target and disables itself.
 */
using UnityEngine;

public class UISliderWrapper : MonoBehaviour {
	[Tooltip("This slider (NGUI) will be updated progressively"), SerializeField]
	protected UISlider slider;

	/// <summary>
	/// The sign gives the cycle direction: positive runs up to 1, negative runs down to 0.
	/// </summary>
	protected int cyclesLeft;
	public float targetValue { get; protected set; }

	[Tooltip("Minimum slider's update speed (before factor applied)"), SerializeField]
	protected float minSpeed = 0.05f;
	[Tooltip("Maximum slider's update speed (before factor applied)"), SerializeField]
	protected float maxSpeed = 0.25f;
	[Tooltip("Slider's update factor speed"), SerializeField]
	protected float speedFactor = 4.0f;
	[Tooltip("True if the first update made should be done immediately. It is modified after first update to false"), SerializeField]
	protected bool firstUpdateIsImmediate = true;

	public virtual float value {
		get {
			return slider.value;
		}
		set {
			// The slider moves at most 0.001 toward the new value with notification on; the rest
			// is animated silently in Update.
			slider.Set(Mathf.MoveTowards(slider.value, value, 0.001f), true);
			SetValue(value);
		}
	}

	private void Start() {
		Reset();
	}

	private void Reset() {
		if (slider == null) {
			slider = GetComponent<UISlider>();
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
					// After a cycle completes, the slider wraps to the opposite end for the next
					// one.
					sliderValue = positive ? 0.0f : 1.0f;
					cyclesLeft += positive ? -1 : 1;
				}
				completedAll = false;
			} else {
				completedAll = UpdateValue(ref sliderValue, targetValue);
			}
			slider.Set(sliderValue, false);
		}

		if (completedAll) {
			enabled = false;
		}
	}

	protected bool UpdateValue(ref float value, float targetValue) {
		float speed = minSpeed;
		if (cyclesLeft != 0) {
			speed = maxSpeed;
		} else {
			// Speed is the remaining distance clamped to [minSpeed, maxSpeed]; from 0.2 toward 0.9
			// it is 0.25, and with speedFactor 4 that is 1.0 per second. Moving downward always
			// gets minSpeed.
			speed = Mathf.Clamp(Mathf.Max(targetValue - value, minSpeed), minSpeed, maxSpeed);
		}
		if (firstUpdateIsImmediate) {
			// Only the first call ever jumps; the flag is never set back to true.
			firstUpdateIsImmediate = false;
			value = targetValue;
		}
		value = Mathf.MoveTowards(value, targetValue, Time.unscaledDeltaTime * speed * speedFactor);
		return Mathf.Approximately(value, targetValue);
	}

	public void SetValue(float value) {
		if (value > 1.0f) {
			// For 2.3 this adds two cycles and leaves a 0.3 target, taken from the value's whole
			// part.
			cyclesLeft += Mathf.FloorToInt(value);
			targetValue = value - Mathf.FloorToInt(value);
		} else if (value < 0.0f) {
			// E.g. -1.25 floors to -2, so cyclesLeft drops by 2 and the target is 0.75.
			cyclesLeft += Mathf.FloorToInt(value);
			targetValue = value - Mathf.FloorToInt(value);
		} else {
			this.targetValue = value;
		}
		enabled = true;
	}

	public virtual void ResetValue(float value) {
		if (slider != null) {
			// Jumps straight to the clamped value, cancels cycles and leaves enabled as it is;
			// with no slider nothing changes.
			value = Mathf.Clamp01(value);
			targetValue = value;
			cyclesLeft = 0;
			slider.value = value;
		}
	}

}

/*
 * Each frame shows the time left until the next wave, split into whole seconds and a fractional
 * part. It shows -1 when no WavesManager was found at Start.
 */
using UnityEngine;

public class WavesUI : MonoBehaviour {

	public Animator animator;
	protected static int hashed_TR_Tick = Animator.StringToHash("TR_Tick");

	public UILabel secondsLabel;
	public UILabel hundrethsLabel;

	public float fontSizeSecondsIncrement = 1.5f;
	protected float initialFontSize;

	protected WavesManager wavesManager;

	void Awake()
	{
		animator = GetComponentInChildren<Animator>();
	}

	void Start()
	{
		wavesManager = WavesManager.instance;

		if (secondsLabel != null) {
			initialFontSize = secondsLabel.fontSize;
		}
	}

	void Update()
	{
		if (secondsLabel != null) {

			float secondsLeft = wavesManager != null ? wavesManager.timeLeftToNextWave : -1f;
			FormatTime(secondsLeft);
		}
	}

	protected void FormatTime(float seconds)
	{

		secondsLabel.text = string.Format("{0}", (int)(seconds));
		// The fraction is formatted as "#.00" followed by a double quote. For example, 3.25
		// seconds gives "3" and ".25\"".
		hundrethsLabel.text = string.Format("{0:#.00}\"", seconds - (int)seconds);
	}
}

/*
 * Each frame fills the slider with the current time between attacks over the configured time, and
 * shows the slider full when that configured time is zero or less.
 */
using UnityEngine;
using UnityEngine.UI;

public class WeaponReloadSliderUI : MonoBehaviour {

	public WeaponClipLoader clipLoader;
	public Slider slider;

	public void Update()
	{
		if (clipLoader == null || slider == null) {
			return;
		}

		float coolDown = clipLoader.timeBetweenAttacks;
		if (coolDown <= 0f) {
			slider.value = 1f;
		} else {
			slider.value = clipLoader.currentTimeBetweenAttacks / coolDown;
		}
	}
}

/*
 * One list entry for an infested district, showing its zip code, time left, threat bar and
 * animator flags. Setting district fills the labels and picks the mission or normal threat slider.
 * DistrictsUI calls UpdateUI periodically, and a zip code listener flags when a player's zip code
 * matches the district's.
 */
using UnityEngine;

public class InfestedDistrictUI : MonoBehaviour
{
	protected InfestedDistrict mDistrict;

	public UILabel zipCodeLabel;

	public UILabel copyZipCodeLabel;

	public UILabel timeLabel;

	public UISlider threatSliderNormal;

	public UISlider threatSliderMission;

	protected UISlider mCurrentThreatSlider;

	public Animator animator;

	public static int hashed_B_PlayerDetected = Animator.StringToHash("B_PlayerDetected");

	public static int hashed_B_Warning = Animator.StringToHash("B_Warning");

	public float maxThreatLevel = 200f;

	public float secondsForWarning = 20f;

	public InfestedDistrict district
	{
		get
		{
			return mDistrict;
		}
		set
		{
			mDistrict = value;
			if (zipCodeLabel != null)
			{
				if (mDistrict == null)
				{
					zipCodeLabel.text = string.Empty;
				}
				else
				{
					zipCodeLabel.text = ZipCodeController.instance.ZipToString(mDistrict.zipCode);
				}
				if (copyZipCodeLabel != null)
				{
					// The copy label mirrors the main zip label whenever the main label exists,
					// and is hidden otherwise.
					copyZipCodeLabel.gameObject.SetActive(value: true);
					copyZipCodeLabel.text = zipCodeLabel.text;
				}
			}
			else if (copyZipCodeLabel != null)
			{
				copyZipCodeLabel.gameObject.SetActive(value: false);
			}
			// The mission slider is used when MissionManager reports a mission for this district.
			// The threatSlider setter hides the previously active slider, so only one slider is
			// visible at a time.
			if ((bool)MissionManager.instance.MissionForDistrict(mDistrict))
			{
				threatSlider = threatSliderMission;
			}
			else
			{
				threatSlider = threatSliderNormal;
			}
		}
	}

	protected UISlider threatSlider
	{
		get
		{
			return mCurrentThreatSlider;
		}
		set
		{
			if (mCurrentThreatSlider != null)
			{
				mCurrentThreatSlider.gameObject.SetActive(value: false);
			}
			mCurrentThreatSlider = value;
			if (mCurrentThreatSlider != null)
			{
				mCurrentThreatSlider.gameObject.SetActive(value: true);
			}
		}
	}

	private void Start()
	{
		ZipCodeController.instance.zipCodeListeners += OnPlayerMoved;
	}

	private void OnDestroy()
	{
		if (ZipCodeController.instanceAvailable)
		{
			ZipCodeController.instance.zipCodeListeners -= OnPlayerMoved;
		}
	}

	public void UpdateUI()
	{
		if (district == null)
		{
			return;
		}
		if (threatSlider != null)
		{
			// For example, a threat level of 50 with maxThreatLevel 200 fills the slider to 0.25.
			threatSlider.value = district.threatLevel / maxThreatLevel;
		}
		float secondsLeft = district.secondsLeft;
		if (timeLabel != null)
		{
			int minutesLeft = Mathf.FloorToInt(secondsLeft / 60f);
			// For example, 125.4 seconds gives 2 minutes and a 5.4-second remainder, shown as
			// "02:05".
			timeLabel.text = $"{minutesLeft:00}:{secondsLeft - minutesLeft * 60:00}";
		}
		if (animator != null)
		{
			// The warning flag is on while fewer than secondsForWarning seconds remain.
			animator.SetBool(hashed_B_Warning, secondsForWarning > secondsLeft);
		}
	}

	protected void OnPlayerMoved(PlayerActionManager player, int zipCode)
	{
		if (!(district == null) && !(animator == null))
		{
			// Flags detection only when the reported zip code equals the district's own.
			animator.SetBool(hashed_B_PlayerDetected, district.zipCode == zipCode);
		}
	}
}

/*
 * A loading screen for slaughterhouse levels. Over timeToShowPercentage seconds it counts a label
 * from 0 up to the required destruction percentage, then sets an animator trigger and shows the
 * final value, and it shows the mission time. Update replaces the base wait with its own copy,
 * which holds back eventsAfterWaiting until the count-up is over.
 */
using UnityEngine;
using System.Text;
using GARNOVO.Math;

public class LevelLoadingSlaughterhouseUI : LevelLoadingUI {

	[SerializeField] protected UILabel			percentageLabel;
	[SerializeField] protected UILabel			timeLabel;

	protected float								currentPercentage;
	protected float								targetPercentage;
	protected float                             currentTime;

	[SerializeField] protected Animator			animator;
	[SerializeField] protected float            timeToShowPercentage	= 1.5f;
	/// <summary>
	/// Reused each frame and cleared before each write. A capacity of 5 fits values such as "100%".
	/// </summary>
	protected StringBuilder						stringBuilder			= new StringBuilder(string.Empty, 5);

	protected override void Update () {
		currentTime						+= Time.deltaTime;
        if (currentTime					<= timeToShowPercentage) {
			if (percentageLabel != null) {
				currentPercentage		= Math.Lerp(0, targetPercentage, currentTime/timeToShowPercentage);
				stringBuilder.Remove(0, stringBuilder.Length);
				stringBuilder.Append(StringUtils.IntToString(Math.FloorToIntNoCheckShort(currentPercentage))).Append("%");
				percentageLabel.text	= stringBuilder.ToString();
				// Pushed forward on every frame of the count-up, so the wait of
				// secondsBeforeInteraction starts only after counting ends. For example, 1.5 s of
				// counting plus 1 s of waiting gives about 2.5 s.
				nextInteractionTime		= Time.unscaledTime + secondsBeforeInteraction;
			} else {
				// With no label there is nothing to animate, so the counter jumps straight to the
				// end.
				currentTime				= timeToShowPercentage;
			}
		} else {
			if (animator != null) {
				// Set again on every frame that stays in this branch.
				animator.SetTrigger(HashedParameters.TR_GENERIC);
			}
			if (percentageLabel != null) {
				stringBuilder.Remove(0, stringBuilder.Length);
				stringBuilder.Append(StringUtils.IntToString(Math.FloorToIntNoCheckShort(targetPercentage))).Append("%");
				percentageLabel.text	= stringBuilder.ToString();
			}
		}

		if(nextInteractionTime			< Time.unscaledTime) {
			enabled						= false;
			eventsAfterWaiting.Invoke();
		}
	}

	protected override void LoadInfoForMission(Mission mission){
		base.LoadInfoForMission (mission);

		if (!LevelManager.instanceAvailable) {
			return;
		}

		LevelRulesSlaughterhouse rules	= LevelManager.instance.levelRules as LevelRulesSlaughterhouse;
		if (rules == null) {
			return;
		}
			
		// A ratio of 0.75 is shown as 75%. This is called from the base Start.
		targetPercentage        		= rules.cattleDestroyedRatioForSuccess * 100;
		if (timeLabel != null) {
			timeLabel.text        		= StringUtils.TimeToMMSS(rules.secondsForMission);
		}
		enabled = true;
	}
}

/*
 * On start, sets the title to the localized name of the current mission, provided the manager, the
 * mission and the label all exist.
 */
using UnityEngine;

public class LevelCompleteUI : MonoBehaviour {

	public UILabel		titleLabel;
	public UILabel		timeLabel;

	void Start () {
		MissionManager missionManager	= MissionManager.instance;
		if (missionManager != null) {
			Mission mission				= missionManager.currentMission;
			if (mission != null && titleLabel != null) {
				titleLabel.text			= Localization.Get (mission.missionNameKey);
			}
		}
	}
}

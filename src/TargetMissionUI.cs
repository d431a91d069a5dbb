/*
 * Extends the distance UI for missions. Assigning a mission targets its transform, sets the sprite
 * name to "Mission_" plus the mission type, and shows the localized short mission name.
 */
using UnityEngine;

public class TargetMissionUI : TargetDistanceUI
{
	public const string missionSpritePrefix = "Mission_";

	#region Properties

	protected Mission mMission;
	#endregion // Properties

	public UILabel missionNamelLabel;

	public UISprite missionSprite;

	public Mission mission { 
		get {
			return mMission;
		}
		set {
			
			if (mMission == value) {
				return;
			}
		
			mMission = value;
			// A null mission only clears the field, and the target, sprite and label keep their
			// previous values.
			if (mMission != null) {
				target = mMission.transform;
				UpdateSprite();

				if (missionNamelLabel != null) {
					missionNamelLabel.text = Localization.Get(mMission.missionNameKeyShort);
				}
			}
		}
	}

	public void UpdateSprite()
	{
		if (missionSprite != null && mission != null) {
			missionSprite.spriteName = missionSpritePrefix + mission.missionType;
		}
	}
}

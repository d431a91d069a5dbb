/*
 * A loading screen for hospital levels that adds the rescue target to the base mission info: the
 * label shows needed/total victims, and the count is inserted into the instructions.
 */
using UnityEngine;

public class LevelLoadingHospitalUI : LevelLoadingUI {

	[SerializeField] protected UILabel amountLabel;
	[SerializeField] protected Color   amountColor;
	
	protected override void LoadInfoForMission(Mission mission){
		base.LoadInfoForMission (mission);

		if (!LevelManager.instanceAvailable) {
			return;
		}

		HospitalLevelRules rules	= LevelManager.instance.levelRules as HospitalLevelRules;
		if (rules == null) {
			return;
		}

		int numberOfVictims			= rules.numberOfVictims;
		// Rounds up. For example, a ratio of 0.6 with 7 victims gives 4.2, which becomes 5, so the
		// label reads "5/7".
		int numberToRescue			= Mathf.CeilToInt(rules.victimsRescuedRatioForSuccess * numberOfVictims);
		if (amountLabel != null) {
			amountLabel.text        = StringUtils.IntToString (numberToRescue) + "/" + StringUtils.IntToString (numberOfVictims);
		}
		if (messageLabel != null) {
			string colorHex			= NGUIText.EncodeColor (amountColor);
			// The base class has already put the localized instructions here. Its {0} placeholder
			// is replaced with the count wrapped in NGUI color tags.
			messageLabel.text       = string.Format(messageLabel.text, string.Format("[{0}]{1}[-]", colorHex, StringUtils.IntToString (numberToRescue)));
		}
	}
}

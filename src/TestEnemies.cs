/*
 * Lets a tester step through troop types by ID, show the chosen type's name on a label, remember
 * it in PlayerPrefs, and spawn it through the generator.
 */
using UnityEngine;

public class TestEnemies : MonoBehaviour {

	public UILabel label;
	public TroopSpawner generator;

	protected int currentID = 1;

	void Start () {
		currentID = PlayerPrefs.GetInt("_test_CurrentEnemyID", 0);

		UpdateLabel ();
	}

	void UpdateLabel () {
		if (label == null) {
			return;
		}

		label.text = ((TroopType)currentID).ToString();
	}

	public void Next () {
		UpdateID(currentID + 1);
		UpdateLabel();
	}

	public void Previous () {
		UpdateID (currentID - 1);
		UpdateLabel ();
	}

	protected void UpdateID (int newValue) {
		// The step is the difference from currentID; Next and Previous pass one more or one less,
		// and zero counts as forward.
		int sign = newValue - currentID;
		if (sign == 0)
			sign = 1;

		TroopType troop = (TroopType)currentID;
		bool existsTroop = false;
		while (!existsTroop) {
			currentID += sign;

			// IDs wrap within 0 to 81, and stepping repeats until TroopManager reports the troop
			// exists.
			if (currentID < 0) {
				currentID = 81;
			} else if (currentID >= 82) {
				currentID = 0;
			}

			troop = (TroopType)currentID;
			existsTroop = TroopManager.instance.ExistsTroop(troop);
        }

		PlayerPrefs.SetInt ("_test_CurrentEnemyID", currentID);
	}

	public void CreateCreature () {
		if (generator == null) {
			return;
		}
		generator.CreateTroopNoReturn ((TroopType)currentID, true);
	}
}

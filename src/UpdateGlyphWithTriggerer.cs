/*
 * Keeps an input glyph showing the glyphs for whichever UserInput the triggerer currently uses.
 */
using UnityEngine;

public class UpdateGlyphWithTriggerer : MonoBehaviour {

	public ActionTriggererOnInput	inputTriggerer;
	public InputGlyphUI				glyphUI;

	protected UserInput				userInput;

	void Start () {
		if(inputTriggerer != null){
			UpdateGlyph();
		}
	}
    new void Reset()
    {
        if(glyphUI == null) {
            glyphUI = GetComponentInChildren<InputGlyphUI>();
        }
    }

    void Update () {
		// Compares by reference with the UserInput used at the last refresh, so the glyph is
		// rebuilt only when the triggerer switches to a different UserInput.
		if(inputTriggerer == null || inputTriggerer.userInput == userInput){
			return;
		}
		UpdateGlyph();
	}

	public void UpdateGlyph(){
		if (glyphUI == null || inputTriggerer == null) {
			return;
		}

		userInput = inputTriggerer.userInput;
		glyphUI.playerID = userInput.playerID;

		// The glyph uses the player id and the input category that belong to this UserInput.
		glyphUI.UpdateUI(InputMappings.GetInputCategoryForUserInput(userInput));
	}
}

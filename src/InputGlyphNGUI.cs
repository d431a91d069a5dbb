using Rewired;
using UnityEngine;

public class InputGlyphNGUI : InputGlyphUI {
	
	public UI2DSprite spriteNGUI;
	public UILabel labelNGUI;

	/// <summary>
	/// The first call with help shown only fetches the collection and returns; drawing happens on a
	/// later call. With no collection to fetch, the sprite and label are hidden.
	/// </summary>
	public override void UpdateUI(int category = 0)
	{
		if (glyph == null && shouldShowHelp) {
			

			// When showing in the editor:
			InputGlyphManager inputGlyphManager = InputGlyphManager.instance;
			if (inputGlyphManager == null) {
				return;
			}


			InputGlyphCollection newGlyph = inputGlyphManager.GetGlyphCollection(playerID);
			if (newGlyph != null) {
				glyph = newGlyph;
				return;
			}
		}
		
		// With no collection or help hidden, both the sprite and the label are hidden.
		if (mGlyph == null || !shouldShowHelp) {
			
			if (spriteNGUI != null) {
				spriteNGUI.enabled = false;
			}
			
			if (labelNGUI != null) {
				labelNGUI.enabled = false;
			}
			
			return;
		}
		
		mGlyph.Configure(this, category);
	}

	public override void SetSprite(Sprite sprite_)
	{
		if (spriteNGUI == null) {
			return;
		}

		if (sprite_ == null) {
			spriteNGUI.enabled = false;
		} else {

			// Protect the anchors.
			UIRect.AnchorPoint left = spriteNGUI.leftAnchor;
			UIRect.AnchorPoint rigth = spriteNGUI.rightAnchor;
			UIRect.AnchorPoint top = spriteNGUI.topAnchor;
			UIRect.AnchorPoint bottom = spriteNGUI.bottomAnchor;

			spriteNGUI.enabled = true;
			spriteNGUI.sprite2D = sprite_;
			spriteNGUI.MakePixelPerfect();

			spriteNGUI.leftAnchor = left;
			spriteNGUI.rightAnchor = rigth;
			spriteNGUI.topAnchor = top;
			spriteNGUI.bottomAnchor = bottom;
			spriteNGUI.UpdateAnchors();
		}
	}

	public override void SetText(string text)
	{
		if (labelNGUI == null) {
			return;
		}

		// Empty text hides the label instead of showing a blank one.
		if (string.IsNullOrEmpty(text)) {
			labelNGUI.enabled = false;
		} else {
			labelNGUI.enabled = true;
			labelNGUI.text = text;
		}
	}
}

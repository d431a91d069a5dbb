/*
 * Forwards the category to two child glyphs, giving the action glyph this glyph's action key and
 * the direction glyph its direction, and skips either one that is not assigned.
 */
using UnityEngine;

public class InputAndDirectionGlyphUI : InputGlyphUI {

	[SerializeField]
	protected InputGlyphUI actionGlyph;

	[SerializeField]
	protected InputGlyphUI directionGlyph;

	public override void UpdateUI(int category)
	{
		if (actionGlyph != null) {
			actionGlyph.category = category;
			actionGlyph.actionKey = actionKey;
		}

		if (directionGlyph != null) {
			directionGlyph.category = category;
			directionGlyph.direction = direction;
		}
	}
}

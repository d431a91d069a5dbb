/*
 * Base glyph source tied to one Rewired controller type. Configure fills an InputGlyphUI with a
 * sprite and a text, using the direction lookups when the UI is an axis and the action-key lookups
 * otherwise. The base lookups all return null, so a subclass must override them to supply real
 * glyphs.
 */
using Rewired;
using UnityEngine;

public class InputGlyphCollection : MonoBehaviour
{
	[SerializeField]
	protected ControllerType controllerType = ControllerType.Keyboard;

	#region Configuration

	public bool MatchesType(ControllerType controllerType_)
	{
		return controllerType == controllerType_;
	}

	/// <summary>
	/// A null controller never matches. A subclass can narrow this beyond the type check, and
	/// InputGlyphManager relies on that distinction when it picks a collection.
	/// </summary>
	public virtual bool IsValidForController(Controller controller)
	{
		return controller != null && MatchesType(controller.type);
	}

	#endregion // // Configuration

	public void Configure(InputGlyphUI ui, int category)
	{
		if (ui == null) {
			return;
		}

		if (ui.isAxis) {

			ui.SetSprite(GetSprite(ui.playerID, ui.direction, category));
			ui.SetText(GetText(ui.playerID, ui.direction, category));

		} else {
			ui.SetSprite(GetSprite(ui.playerID, ui.actionKey, category));
			ui.SetText(GetText(ui.playerID, ui.actionKey, category));
		}
	}

	protected virtual Sprite GetSprite(int playerID, ActionKey key, int category)
	{
		return null;
	}

	protected virtual string GetText(int playerID, ActionKey key, int category)
	{
		return null;
	}


	protected virtual Sprite GetSprite(int playerID, Directions direction, int category)
	{
		return null;
	}

	protected virtual string GetText(int playerID, Directions direction, int category)
	{
		return null;
	}
}

/*
 * Adds disabled-highlight appearance, per-direction auto-navigation flags and a CancelEvent to
 * ICancelHandler, so implementers must also supply its OnCancel(BaseEventData).
 */
namespace Rewired.UI.ControlMapper {
	using Rewired;
	using Rewired.Data.Mapping;
	
	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.EventSystems;
	using UnityEngine.Events;

	public interface ICustomSelectable : ICancelHandler {
		Sprite disabledHighlightedSprite { get; set; }
		Color disabledHighlightedColor { get; set; }
		string disabledHighlightedTrigger { get; set; }
		bool autoNavUp { get; set; }
		bool autoNavDown { get; set; }
		bool autoNavLeft { get; set; }
		bool autoNavRight { get; set; }
		
		event UnityAction CancelEvent;
	}
}

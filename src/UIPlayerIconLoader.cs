/*
 * Copies the assigned player's appearance icon into a Unity UI Image and an NGUI sprite, whichever
 * are assigned, once at Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPlayerIconLoader : MonoBehaviour
{
	public PlayerActionManager player;
	public Image uiSprite;
	public UISprite nguiSprite;

	private void Start()
	{
		if (player == null) {
			return;
		}

		CharacterAppearanceManager appearance = player.appearanceManager;
		if (appearance == null) {
			return;
		}

		if (uiSprite != null) {
			uiSprite.sprite = appearance.iconSprite;
		}

		if (nguiSprite != null) {
			nguiSprite.spriteName = appearance.iconSpriteName;
		}
	}
}

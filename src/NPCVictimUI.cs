/*
 * Shows, on a UI Image, the icon of the player an NPC victim is following, checked after all
 * Update calls each frame. The icon comes from the followed player's appearance manager, with
 * lostSprite used when that player has none.
 */
using UnityEngine;

public class NPCVictimUI : MonoBehaviour {

    [SerializeField]
    protected NPCVictim                 victim;

    [SerializeField]
    protected UnityEngine.UI.Image      playerImage;

    [SerializeField]
    protected Sprite    lostSprite;

    /// <summary>
    /// currentPlayerFollowing starts null, so the first lookup happens once the victim follows a
    /// non-null player.
    /// </summary>
    protected Sprite    playerSprite;
    protected PlayerActionManager currentPlayerFollowing;

//------------------------------------------------------------------------
    void LateUpdate() {
	    // Outside the Following state nothing changes, so the image keeps the last sprite it was
	    // given.
	    switch (victim.state)
	    {
	        case NPCVictim.State_Following:
                // The sprite is only looked up when the followed player changes; Following is the
                // only state handled.
                if (currentPlayerFollowing != victim.playerToFollow)
                {
                    currentPlayerFollowing = victim.playerToFollow;
                    CharacterAppearanceManager appearance = currentPlayerFollowing.appearanceManager;
                    if (appearance != null)
                    {
                        playerSprite = appearance.iconSprite;
                    }
                    else
                    {
                        playerSprite = lostSprite;
                    }
                }

                UpdatePlayerImage();
	            break;
            default:
	            break;
	    }
	}

//------------------------------------------------------------------------
    protected void UpdatePlayerImage()
    {
        if (playerImage == null)
        {
            return;
        }

        // Assigning only on change avoids writing the same sprite to the Image every frame.
        if (playerImage.sprite != playerSprite)
        {
            playerImage.sprite = playerSprite;
        }
    }

}

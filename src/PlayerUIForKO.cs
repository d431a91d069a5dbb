using UnityEngine;

/// <summary>
/// The marker shown over a knocked-out player (by <see cref="RespawnPlayer"/>) until another
/// player revives them: it names the player who is down.
/// </summary>
public class PlayerUIForKO : MonoBehaviour
{
    [SerializeField]
    protected UILabel playerLabel;

    protected PlayerActionManager mKodPlayer;

    /// <summary>
    /// The player who is down.
    /// </summary>
    public PlayerActionManager kodPlayer
    {
        get
        {
            return mKodPlayer;
        }
        set
        {
            mKodPlayer = value;
            if (playerLabel != null && mKodPlayer != null)
            {
                playerLabel.text = Localization.Get(LocalizationKeys.PLAYER_SHORT) + mKodPlayer.playerID;
            }
        }
    }
}

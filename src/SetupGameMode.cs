/*
 * Menu entry for one game mode: on enable it shows the mode's localized title, ShowDescription
 * fills the description label, and a click either records the mode in the game setup manager or,
 * with startSessionInstead set, starts a session in that mode at startSceneName.
 */
using UnityEngine;


public class SetupGameMode : MonoBehaviour
{
    public GameMode gameMode;

    [SerializeField]
    protected bool startSessionInstead;

    [SerializeField]
    protected UILabel titleLabel;

    [SerializeField]
    protected UILabel descriptionLabel;

    [SerializeField]
    protected string startSceneName = string.Empty;


    void OnEnable () {
        if (titleLabel != null) {
            titleLabel.text = Localization.Get(GameSetupManager.GameModeTitleKey(gameMode), true);
        }
    }

    public void OnClick () {
        // The session path does nothing if no session manager exists yet.
        if (startSessionInstead) {
            if (!GameSessionManager.instanceAvailable)
                return;

            GameSessionManager.instance.StartNewSession(gameMode, startSceneName);
        } else {
            GameSetupManager.instance.SetGameMode(gameMode);
        }
    }

    public void ShowDescription () {
        if (descriptionLabel != null) {
            descriptionLabel.text = Localization.Get(GameSetupManager.GameModeDescriptionKey(gameMode), true);
        }        
    }
}

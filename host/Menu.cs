// The start's menu choice: the click that NGUI would send to the first scene's game-mode button.
using UnityEngine;

namespace Host
{
    public static class Menu
    {
        /// <summary>Clicks the mode button of that mode in the loaded scene; false when the scene has none.</summary>
        public static bool ChooseMode(GameMode mode)
        {
            foreach (SetupGameMode button in Object.FindObjectsOfType<SetupGameMode>())
            {
                if (button.gameMode != mode) continue;
                button.gameObject.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
                return true;
            }
            Debug.LogWarning("No button for game mode " + mode + " in scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            return false;
        }
    }
}

/*
 * Button handler that pops the top UI screen, sets the chosen game mode, and then initializes the
 * game setup with the vehicle flag.
 */
using UnityEngine;

public class SelectGameMode : MonoBehaviour
{
    public GameMode gameMode;
    public bool useVehicles;

    // Functions ----------------------------------------------
    public void OnClick()
    {
        UIStack.instance.Pop();
        GameSetupManager.instance.SetGameMode(gameMode);
        GameSetupManager.instance.Initialize(useVehicles);
    }
}

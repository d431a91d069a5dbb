/*
 * Button handler that hands its inspector-chosen difficulty to the game setup manager on click.
 */
using UnityEngine;


public class SetupGameDifficulty : MonoBehaviour
{
    public DifficultyLevel difficultyLevel;


    void OnEnable () {
    }

    public void OnClick () {
        GameSetupManager.instance.SetGameDifficulty (difficultyLevel);
    }
}

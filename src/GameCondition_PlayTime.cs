/*
 * A condition that passes once the current session time plus the saved total session time reaches
 * totalSeconds (1800 by default); without loaded save data, only the current session counts.
 */
using UnityEngine;

public class GameCondition_PlayTime : MonoBehaviour, IGameCondition {

    [Tooltip("Play time seconds to check the test as passed")]
    [SerializeField]
    protected int totalSeconds = 30 * 60;

	public bool Check()
    {
        float currentPlayTime = GameSessionManager.instance.currentSessionTime;
        SaveGameData savedData = SaveGameData.loadedData;
        if(savedData != null)
        {
            currentPlayTime += savedData.totalSessionTime;
        }
        return currentPlayTime >= totalSeconds;
    }
}

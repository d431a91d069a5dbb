/*
 * Button handler that starts the assigned mission on click, or asks the mission manager for the
 * next level when none is assigned.
 */
using TMPro;
using UnityEngine;


public class StartMission : MonoBehaviour
{
    [Tooltip("If null, will load the next scene instead")]
    [SerializeField]
    protected Mission mission;


    public void OnClick () {
        MissionManager manager = MissionManager.instance;

        if (mission != null) {
            manager.StartMission(mission);
        } else {
            manager.LoadNextLevel ();
        }
    }
}

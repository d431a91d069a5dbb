/*
 * Resolves a player death against the shared lives count: with lives left it spends one and runs
 * actionOnPlayerDead, or reloads the default level if that action is not set; with none left it
 * runs actionOnGameLost.
 */
using UnityEngine;

public class ActionLevelDeadResult : MonoBehaviour
{
    [Tooltip("Pushes the loss UI if the player(s) losses the game, not if there are lives left")]
    [SerializeField]
    protected IAction actionOnGameLost;

    [Tooltip("Action to show ")]
    [SerializeField]
    protected IAction actionOnPlayerDead;

    public void OnPlayersDead()
    {
        CharacterDataManager manager = CharacterDataManager.instance;

        // A count of 1 still lands here, so the loss branch runs only once the count is already 0;
        // with no loss action set, nothing happens then.
        if (manager.LivesLeft() > 0)
        {
            manager.ModifyLives(-1);
            if (actionOnPlayerDead != null)
            {
                actionOnPlayerDead.Act();
            }
            else
            {
                MissionManager.instance.LoadDefaultLevel();
            }
        }
        else
        {
            if (actionOnGameLost != null)
            {
                actionOnGameLost.Act();
            }
        }
    }

}

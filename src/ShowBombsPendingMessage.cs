/*
 * Shows bomb-arming help. When players reach this object it shows armed devices out of the total.
 * On every arming update it shows the detonators left or that the exit should be reached.
 */
using UnityEngine;

public class ShowBombsPendingMessage : MonoBehaviour
{
    protected BuildingLevelRules buildingLevelRules;
    protected PlayerDetector playerDetector;
    public string pendingMessage = "There are {0} bombs to arm before leaving";
    public string bombsLeftMessage = "{0} bombs left";
    public string readyMessage = "Head to the exit before everything blows";

    /// <summary>
    /// LevelManager.instance must exist by Start; listeners attach only if a PlayerDetector is
    /// present and the rules are BuildingLevelRules.
    /// </summary>
    void Start ()
    {
        playerDetector = GetComponent<PlayerDetector>();
        if (playerDetector != null)
            playerDetector.listeners += OnPlayersDetected;

        buildingLevelRules = LevelManager.instance.levelRules as BuildingLevelRules;
        if (buildingLevelRules != null)
            buildingLevelRules.listeners += OnDetonatorsArmed;
    }

    void OnDestroy ()
    {
        if (playerDetector != null)
            playerDetector.listeners -= OnPlayersDetected;

        if (buildingLevelRules != null)
            buildingLevelRules.listeners -= OnDetonatorsArmed;
    }

    protected void OnPlayersDetected (PlayerDetector detector)
    {
        if (buildingLevelRules == null)
            return;

        if (!buildingLevelRules.bombsArmed)
            HelpWidgetUI.ShowHelpMessage(pendingMessage.Replace("{0}", buildingLevelRules.devicesArmed + "/" + buildingLevelRules.totalDetonators), 4);
    }

    protected void OnDetonatorsArmed (bool armed, int detonatorsArmed, int totalDetonators)
    {
        if (buildingLevelRules == null)
            return;

        if (!buildingLevelRules.bombsArmed)
            HelpWidgetUI.ShowHelpMessage(bombsLeftMessage.Replace("{0}", buildingLevelRules.detonatorsLeft.ToString()), 4);
        else
            HelpWidgetUI.ShowHelpMessage(readyMessage, 4);
    }
}

/*
 * When enabled, moves the navigable controller's focus to one of two buttons based on player 1's
 * global statistics. The default mission button is focused once a success is recorded, and the
 * tutorial button is focused otherwise.
 */
using UnityEngine;

public class MissionSelectionUI: MonoBehaviour
{
    [SerializeField]
	protected UIControllerNavigable controller;
    [Tooltip("Always enabled")]
    [SerializeField]
    protected UIInteractableButton tutorialButton;
    [Tooltip("Enabled if times played > 0")]
    [SerializeField]
    protected UIInteractableButton defaultMissionButton;


	void OnEnable()
	{
		CharacterStatistics stats = StatisticsManager.instance.GlobalStatisticsForPlayer(1);
		bool enableDefault = stats != null;
		if (enableDefault)
		{
			Mission.MissionStats missionStats= stats.StatsForMissionType(Mission.MissionType.Tutorial);
			enableDefault = missionStats != null;
			if (enableDefault)
			{
				enableDefault = missionStats.timesSucceeded > 0;
			}
            else
            {
                // Outskirts results are checked only when no Tutorial stats exist at all. A
                // Tutorial entry with zero successes keeps focus on the tutorial button without
                // looking at Outskirts.
                missionStats = stats.StatsForMissionType(Mission.MissionType.Outskirts);
                enableDefault = missionStats != null && missionStats.timesSucceeded > 0;
            }

		}

		UIInteractableComponent next = tutorialButton;
		if (enableDefault)
		{
			next = defaultMissionButton;
		}
		if (controller != null)
		{
            controller.SelectObject(next.gameObject);
		}
	}
}

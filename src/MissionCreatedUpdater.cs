/*
 * Reports its requirements as met when the player is in the configured area and that area has a
 * mission of the set type that is pending or locked, or hidden when hiddenMissionsToo is on. With
 * onlyFirstTime, it also stores a done flag in the session prefs.
 */
using UnityEngine;
using System.Collections.Generic;

public class MissionCreatedUpdater : AreaDependantUpdater
{
    [Tooltip("When one mission of this type is done, the events are invoked")]
    [SerializeField]
    protected Mission.MissionType missionType;

    [SerializeField]
    protected bool hiddenMissionsToo = true;

    protected override bool CheckAndUpdateRequirements(int currentArea)
    {
        int areaIndex = areaID;
        // A negative areaID counts back from the last area; for example, -1 with 5 areas gives 4.
        if (areaIndex < 0)
        {
            areaIndex = GameSessionManager.instance.numberOfAreas + areaIndex;
        }

        if (areaIndex != currentArea)
            return false;

        List<Mission> missions = MissionManager.instance.GetMissionsAtArea(areaIndex);

        bool founded = false;
        for (int i = 0; i < missions.Count; i++)
        {
            var mission = missions[i];
            if (mission.missionType == missionType)
            {
                if (mission.state == Mission.State.Pending || mission.state == Mission.State.Locked ||
                        (hiddenMissionsToo && mission.state == Mission.State.Hidden))
                {
                    founded = true;
                    break;
                }
            }
        }

        if (founded == false)
            return false;

        if (onlyFirstTime)
        {
            BasePlayerPrefs<SessionPlayerPrefs>.SetBool(GetID(), true);
        }

        return true;
    }
    
}

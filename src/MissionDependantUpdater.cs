/*
 * Reports its requirements as met when the most recently played mission has the set type and
 * state, subject to an area mode. Per-area and overall done flags live in the session prefs under
 * keys built from ID, which Awake derives from the serialized settings.
 */
using UnityEngine;
using UnityEngine.Events;


public class MissionDependantUpdater : TopDownUpdater
{
    public enum AreaMode
    {
        Always,
        OncePerArea,
        OneAreaAlways,
        OneAreaOnce,
    }


    [Tooltip("When one mission of this type is done, the events are invoked")]
    [SerializeField]
    protected Mission.MissionType missionType;

    [SerializeField]
    protected AreaMode areaMode;

    [Tooltip("Which state is valid for checking the state?")]
    [SerializeField]
    protected Mission.State missionState = Mission.State.Success;

    //Prefs Fields

    [SerializeField]
    protected int areaID = -1;

    protected string ID = string.Empty;

    private void Awake()
    {
        // For example, type 3, state 2, mode 1 and area -1 give "3_2_1_-1".
        ID = string.Format("{0}_{1}_{2}_{3}", (int)missionType, (int)missionState, (int)areaMode, areaID);
    }

    protected override bool CheckAndUpdateRequirements(int currentArea)
    {
        Mission mission = MissionManager.instance.lastMission;
        if (mission == null )
            return false;
        if (mission.missionType != missionType )
            return false;

        if (mission.state != missionState)
        {
            return false;
        }
        int areaToCheck = areaID;
        if (areaToCheck < 0)
        {
            // For example, areaID -2 with 5 areas checks area 3.
            areaToCheck = GameSessionManager.instance.numberOfAreas + areaID;
        }
        
        // The area argument is replaced by the mission's own area, so the check concerns where the
        // mission was played.
        currentArea = mission.areaId;

        bool valid = false;

        switch (areaMode)
        {
            // OneAreaOnce needs the configured area and an already set flag for it, and records
            // the overall flag whether or not that test passed.
            case AreaMode.OneAreaOnce:
                valid = currentArea == areaToCheck && CheckAreaDone( currentArea );
                SetAlreadyDone();
                break;
            case AreaMode.OneAreaAlways:
                valid = currentArea == areaToCheck;
                break;
            // OncePerArea passes when this area's flag is set, and records the overall flag once
            // every area from 0 to numberOfAreas - 1 has its flag.
            case AreaMode.OncePerArea:
                valid = CheckAreaDone(currentArea);

                if (CheckAllAreasDone())
                {
                    SetAlreadyDone();
                }
                break;
            case AreaMode.Always:
                valid = true;
                break;
        }

        return valid;
    }

    protected bool CheckAreaDone(int area)
    {
        return BasePlayerPrefs<SessionPlayerPrefs>.GetBool(GetIDForAreaCheck(area),false);
    }

    protected bool CheckAllAreasDone()
    {
        if (GameSessionManager.instanceAvailable == false)
            return false;

        int totalAreas = GameSessionManager.instance.numberOfAreas;
        for (int i = 0; i < totalAreas; i++)
        {
            if (BasePlayerPrefs<SessionPlayerPrefs>.GetBool(GetIDForAreaCheck(i), false) == false)
                return false;
        }
        return true;
    }

    protected string GetIDForAreaCheck(int area)
    {
        // For example, ID "3_2_1_-1" and area 2 give "3_2_1_-1-A2".
        return string.Format("{0}-A{1}", GetID(), area);
    }

    protected override bool CheckAlreadyDone()
    {
        return BasePlayerPrefs<SessionPlayerPrefs>.GetBool(GetID(), false);
    }
    protected void SetAlreadyDone()
    {
        BasePlayerPrefs<SessionPlayerPrefs>.SetBool(GetID() , true);
    }

    protected override string GetID()
    {
        return ID;
    }
}

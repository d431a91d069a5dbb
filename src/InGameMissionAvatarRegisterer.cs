/*
 * Before registering its avatar with the narrative hub, moves it onto a randomly chosen mission
 * entrance of the configured mission type in the current city area.
 */
using System.Collections.Generic;
using UnityEngine;

public class InGameMissionAvatarRegisterer : Narrative.InGameAvatarRegisterer
{
    [Tooltip("The registered will be a mission of this type")]
    [SerializeField]
    protected Mission.MissionType missionType;

    /// <summary>
    /// Declared with new, hiding the base OnEnable, so positioning happens before each
    /// registration.
    /// </summary>
    protected new void OnEnable()
    {
        RegisterMission();
    }

    public void RegisterMission()
    {
        FetchMissionAvatar();
        RegisterAll();
    }

    /// <summary>
    /// Does nothing when the component isn't a narrative avatar or no entrance matches; the integer
    /// Random.Range excludes its upper bound, so each index is reachable.
    /// </summary>
    protected void FetchMissionAvatar()
    {
        Narrative.IInGameNarrativeAvatar avatar = avatarComponent as Narrative.IInGameNarrativeAvatar;
        if (avatar == null)
        {
            return;
        }

        List<MissionEntrance> entrances = MissionEntrance.EntrancesForMissionTypeAtArea(missionType, GameSessionManager.instance.currentCityArea);
        if (entrances.Count == 0)
        {
            return;
        }

        MissionEntrance entrance = entrances[Random.Range(0, entrances.Count)];
        avatar.SetTransform(entrance.transform);
    }
}

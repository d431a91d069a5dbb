/*
 * Collects the mission entrances of one mission type and area as they are created, and on Focus
 * sends the camera to one of them, firing reachedEvents once the camera arrives.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class FocusCameraOnMission : MonoBehaviour
{
	[SerializeField] protected FocusCamera cameraFocus;
	[SerializeField] protected Mission.MissionType missionType;
	[SerializeField] protected UnityEvent reachedEvents;
	[SerializeField] protected int areaID = -1;

	protected List<MissionEntrance> candidates = new List<MissionEntrance> ();

	public Transform cameraTarget {
		get;
		set;
	}

	void Awake ()
	{
		MissionEntrance.creationListeners += OnMissionCreated;
	}

	void OnDestroy ()
	{
		if (cameraFocus != null) {
			cameraFocus.reachedListeners -= OnEntranceReached;
		}
		MissionEntrance.creationListeners -= OnMissionCreated;
	}

	protected void OnMissionCreated (MissionEntrance entrance)
	{
		if(entrance.mission == null || entrance.mission.missionType != missionType) {
			return;
		}

		int aID = areaID;
		if (aID < 0) {
			// A negative areaID counts back from the area count: -1 with 5 areas selects area 4.
			aID = GameSessionManager.instance.numberOfAreas + aID;
		}

		if (entrance.mission.areaId != aID) {
			return;
		}

		candidates.Add (entrance);
	}

	public void Focus()
	{
		if(cameraFocus == null) {
			return;
		}

		MissionEntrance entrance = null;
		int total = candidates.Count;
		// Starts at a random index and wraps around, taking the first non-null candidate; with no
		// candidates the loop never runs and Focus returns.
		int i = UnityEngine.Random.Range (0, total);
		for(int loop = 0; loop < total; ++loop, ++i) {
			if (i >= total) {
				i = 0;
			}
			entrance = candidates [i];
			if (entrance != null) {
				break;
			}
		}

		if(entrance == null) {
			return;
		}
			
		cameraFocus.GoToTarget (entrance.transform);
		// The handler removes itself when called, so each Focus fires reachedEvents at most once.
		cameraFocus.reachedListeners += OnEntranceReached;
	}

	private void OnEntranceReached(FocusCamera focus)
	{
		focus.reachedListeners -= OnEntranceReached;
		if (reachedEvents != null) {
			reachedEvents.Invoke ();
		}
	}
}

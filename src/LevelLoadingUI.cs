/*
 * A base loading screen. On Start it fills the title and instructions from the current mission
 * through the overridable LoadInfoForMission. Update then waits secondsBeforeInteraction of
 * unscaled time before disabling itself and invoking eventsAfterWaiting.
 */
using UnityEngine;

public class LevelLoadingUI : MonoBehaviour {

	public UILabel		titleLabel;
	public UILabel		messageLabel;

	protected float		nextInteractionTime;

	public UnityEngine.Events.UnityEvent	eventsAfterWaiting;
	public float							secondsBeforeInteraction	= 1.0f;

	void Start () {
		MissionManager missionManager	= MissionManager.instance;
		if (missionManager != null) {
			LoadInfoForMission(missionManager.currentMission);
		}
		// Uses unscaled time, so the wait still elapses when the time scale is 0.
		nextInteractionTime				= Time.unscaledTime + secondsBeforeInteraction;
	}

	protected virtual void Update () {
		if(nextInteractionTime			< Time.unscaledTime) {
			// The component is disabled before the events are invoked, so they fire once per
			// enable.
			enabled						= false;
            eventsAfterWaiting.Invoke();
        }
	}

	protected virtual void LoadInfoForMission(Mission mission){
		if (mission == null) {
			return;
		}
		if (titleLabel != null) {
			titleLabel.text = Localization.Get (mission.missionNameKey);
		}
		if (messageLabel != null) {
			messageLabel.text = Localization.Get (mission.missionInstructionsKey);
		}
	}
}

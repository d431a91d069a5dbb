/*
 * Plays one of two inspector-assigned event lists according to the MissionManager's last mission
 * result, either on Start or when LoadResults is called.
 */
using UnityEngine;
using UnityEngine.Events;


public class LoadGameResult : MonoBehaviour {

	public UnityEvent winEvents;
	public UnityEvent lossEvents;

	public bool loadOnStart = true;
	
	#region MonoBehaviour
	void Start()
	{
		if( loadOnStart )
			LoadResults();
	}
	#endregion

	#region ResultsToLoad
	public void LoadResults() 
	{
		// Only Success counts as a win. Every other state, such as Failure or Missed, fires the
		// loss events.
		bool isWonResult = MissionManager.instance.LastMissionResult() == Mission.State.Success;
		
		if( isWonResult )
			winEvents.Invoke();
		else
			lossEvents.Invoke();
	}
	#endregion
}

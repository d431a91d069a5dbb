using UnityEngine;

/// <summary>
/// Base class that checks the game state for a specific mission being completed against a state value.
/// </summary>
public abstract class TopDownUpdater : MonoBehaviour
{
	/// <summary>
	/// These are invoked when the conditions are met
	/// </summary>
	[Tooltip("These are invoked when the conditions are met")]
	public UnityEngine.Events.UnityEvent completedEvents;

	protected abstract string GetID();
	protected abstract bool CheckAlreadyDone();

	protected abstract bool CheckAndUpdateRequirements(int currentArea);

  private void Start()
	{
		// Work already done at load removes the component before it subscribes, so its events
		// never fire.
		var result = CheckAlreadyDone();
		if (result)
		{
			Destroy(this);
			return;
		}

		// Static event: the subscription outlives scenes, which is why OnDestroy must remove it.
		GameSessionManager.areaListeners += OnAreaChanged;
  }

	private void OnDestroy()
	{
		GameSessionManager.areaListeners -= OnAreaChanged;
	}

	/// <summary>
	/// Invoked when the area changes
	/// </summary>
	/// <param name="newArea"> The new area. </param>
	protected void OnAreaChanged(int newArea)
	{
		// Checked on every area change; events fire each time the check returns true.
		if (CheckAndUpdateRequirements(newArea))
		{
			Notify();
		}
	}

	protected void Notify()
	{
		completedEvents.Invoke();
	}
}

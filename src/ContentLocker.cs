using UnityEngine;

/// <summary>
/// Requires a ContentLockManager in the scene to work properly.
/// </summary>
public class ContentLocker : MonoBehaviour
{
	/// <summary>
	/// Condition to check if the content should be unlocked
	/// </summary>
	[Tooltip("Condition to check if the content should be unlocked")]
	[SerializeField]
	protected IGameCondition gameCondition;

	private void Start()
	{
		// With no condition set, content counts as unlocked at once.
		if (CheckUnlocked())
		{
			UnlockContent();
			// Only the component is removed; the unlocked object stays in the scene.
			Destroy(this);
		}
		else
		{
			// The manager rechecks later through CheckContentUnlocked.
			ContentLockerManager.instance.AddLockedContent(this);
		}
	}

	public virtual void UnlockContent()
	{
		ContentLockerManager.instance.UnlockContent(gameObject);
	}

	public bool CheckUnlocked()
	{
		// Unity does not serialize an interface field: the condition is the component beside the locker.
		if (gameCondition == null) gameCondition = GetComponent<IGameCondition>();

		if (gameCondition == null)
		{
			return true;
		}

		return gameCondition.Check();
	}
}

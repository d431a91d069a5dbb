/*
 * Opens a store screen when the player uses the entrance, and drives the door around it. Detecting
 * a player opens the door. UseByPlayer pushes the store UI, hands it this entrance's scope and the
 * store's inventory, subscribes to UI stack events and closes the door. When that UI is popped,
 * OnUIClosed unsubscribes and opens the door again to let the player out.
 */
using UnityEngine;

public class StoreEntrance : MonoBehaviour, IPlayerInteractable
{
	public PlayerDetector playerDetector;
	public Door door;

	public GameObject storeUIPrefab;
	protected GameObject storeUIObject;

	[Tooltip("Scope of the items sell at this store")]
	public PlayerActionManager.PlayerScope scopeOfItems = PlayerActionManager.PlayerScope.Character;

	public Store store;

	void Start ()
	{
		if (playerDetector != null)
		{
			playerDetector.listeners += OnPlayerDetected;
		}

		if (store == null)
		{
			store = GetComponent<Store>();
		}
	}

	void OnDestroy()
	{
		if (playerDetector != null)
		{
			playerDetector.listeners -= OnPlayerDetected;
		}

		if (UIStack.instance != null)
		{
			UIStack.instance.listeners -= OnUIClosed;
		}
	}

	protected void OnPlayerDetected(PlayerDetector detector)
	{
		if (door != null)
		{
			door.OpenDoor();
		}
	}

	/// <summary>
	/// Reacts only to a pop (pushing false) of the exact object this entrance pushed.
	/// </summary>
	protected void OnUIClosed(GameObject uiObject, bool pushing)
	{
		if (!pushing && storeUIObject == uiObject)
		{
			UIStack.instance.listeners -= OnUIClosed;

			// Push the player out
			PushOutPlayer();
		}
	}

	protected void PushOutPlayer()
	{
		if (door != null)
		{
			door.OpenDoor();
		}
	}

	public bool UseByPlayer(PlayerActionManager player)
	{
		
		if (player == null)
		{
			return false;
		}

		UserInput brain = player.userInput;
		// A Use press that has been held longer than 0.2 seconds is ignored.
		if (brain != null && brain.GetButtonTimePressed(ActionKey.Use) > .2f)
		{
			return false;
		}

		storeUIObject = UIStack.instance.PushUI(storeUIPrefab);
		if (storeUIObject == null)
		{
			return false;
		}

		StoreUI storeUI = storeUIObject.GetComponent<StoreUI>();
		if (storeUI != null && store != null)
		{
			storeUI.scopeOfItems = scopeOfItems;
			storeUI.storeInventory = store.inventory;
		}

		// Removing before adding keeps a single subscription even when the entrance is used
		// several times.
		UIStack.instance.listeners -= OnUIClosed;
		UIStack.instance.listeners += OnUIClosed;

		if (door != null)
		{
			door.CloseDoor();
		}

		return true;
	}
}

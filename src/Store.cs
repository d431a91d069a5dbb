/*
 * Gives each store in the scene an ID and fetches its inventory from the game session for its
 * area. Awake takes the next value of a static counter as storeId and registers the store. The
 * first Start after the flag is cleared asks the session manager to set up currentIndex
 * inventories for the area, and then each store requests its own inventory by storeId. OnDestroy
 * lowers the counter, clears the flag and unregisters the store.
 */
using UnityEngine;
using System.Collections.Generic;

public class Store : MonoBehaviour
{
	public const int STORE_INVALID_ID = -1;
	protected static int currentIndex = 0;
	public int areaId = 0;
	public int storeId;
	public PlayerActionManager.PlayerScope scopeOfItems;
	protected StoreInventory mInventory;
	/// <summary>
	/// Assigning an inventory stamps it with this store's storeId and areaId.
	/// </summary>
	public StoreInventory inventory
	{
		get
		{
			return mInventory;
		}
		protected set
		{
			mInventory = value;
			if (mInventory != null)
			{
				mInventory.storeId = storeId;
				mInventory.areaId = areaId;
			}
		}
	}

	protected static bool shopsInitializedOnDistrict = false;

	protected static List<Store> stores = new List<Store>(10);

	void Awake()
	{
		storeId = currentIndex++;
		stores.Add(this);
	}

	void Start()
	{
		if (!GameSessionManager.instanceAvailable)
		{
			return;
		}
		GameSessionManager manager = GameSessionManager.instance;

		// For objects loaded together, every Awake runs before any Start, so currentIndex here
		// equals the number of stores registered; the flag stays set until a store is destroyed.
		if (!shopsInitializedOnDistrict)
		{
			shopsInitializedOnDistrict = true;
			manager.StoreInventoriesAtArea(currentIndex, areaId);
		}

		// Get the inventory
		inventory = manager.StoreInventoryAtAreaForStoreId(currentIndex, areaId, storeId);

		if (inventory == null)
		{
			return;
		}
	}

	void OnDestroy()
	{
		shopsInitializedOnDistrict = false;

		currentIndex--;
		if (stores.Contains(this))
		{
			stores.Remove(this);
		}
	}

	public List<ItemOnSale> ItemsOnSale()
	{
		if (inventory == null)
		{
			return new List<ItemOnSale>();
		}

		return inventory.GetItemsWithScope(scopeOfItems);
	}

	public static Store StoreById(int id)
	{
		for (int i = 0; i < stores.Count; i++)
		{
			Store store = stores[i];
			if (store != null && store.storeId == id)
			{
				return store;
			}
		}

		return null;
	}
}

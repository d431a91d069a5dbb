using UnityEngine;
using Rewired;
using System;
using System.Collections.Generic;

/// <summary>
/// 
/// GameSessionManager - player info holder for each play session
/// 
/// This manager is a bit the God object that holds other generic data.
/// It may be split in the future, or renamed(ex GameHolder)
/// with the following:
/// 1. Stores: inventory management and level-based items unlocking
/// 2. Costs for items (like weapons) and factors for different item categories
/// 3. Current city areas, neede for drop, spawn and cost factor
/// 4. Current boss killed count
/// 
/// </summary>

public class GameSessionManager : MonoBehaviour
{
    /* =================================================================
     *  Singleton pattern
     */

    protected static GameSessionManager mInstance;

    /// <summary>
    /// Lazily creates a holder GameObject on first access, so reading this never returns null; use
    /// instanceAvailable to check without creating one.
    /// </summary>
    public static GameSessionManager instance
    {
        get
        {
            if(mInstance == null)
            {
                GameObject newHolder = new GameObject("GameSessionManager");
                mInstance = newHolder.AddComponent<GameSessionManager>();
            }

            return mInstance;
        }

        protected set
        {
            mInstance = value;
        }
    }

    /// <summary>
    /// Checks for an instance without creating one, for use in teardown paths and static helpers.
    /// </summary>
    public static bool instanceAvailable
    {
        get
        {
            return mInstance != null;
        }
    }

    /* =================================================================
     * Session management
     */

    // Session number gets incremented as soon as our
    // game scene starts load.
    // It's treated as the current session ID.
    public int sessionID
    {
        get
        {
            // Before saved data has loaded the session ID reads as 0, so IDs captured that early
            // compare as old once data arrives.
            if (sessionData == null)
            {
                return 0;
            }

            return sessionData.sessionsPlayed;
        }
    }

	public enum SessionState
    {
        Uninitialized,  // Initial state (0) - never assigned
                        // GameSessionManager hasn't been created yet

        Started,        // Session has started (1)

        Ended           // Session has ended (2) - require blocking user input.

        // use states instead of external singleton flags
        // to prevent double calls/duplicated session starting
        // requests.
        // set to ended when victory/game over screens show
        // to prevent duplicated score saving.
    }

    // Starts as uninitialized which always
    // changes to started when level loads and ends
    // at the win/loss screen.
    public SessionState state
    {
        get;
        protected set;
    }

    // session delegates
    public delegate void SessionStartEvent(GameMode gameMode);
    public delegate void SessionEndEvent();
    public static SessionStartEvent startListeners;
    public static SessionEndEvent endListeners;

    // Prices delegates
    public delegate void CostForItemEvent(ItemOnSale item, int playerID, ref float itemFactor, ref float categoryFactor);
    public CostForItemEvent costListeners;

    public delegate void ItemOnSaleEvent(ItemOnSale item, int playerID);
    public ItemOnSaleEvent itemSoldListeners;

    // Player position management
    protected bool restorePositionOnPlayerJoined;

    public SaveGameData sessionData { get; protected set; }

    [SerializeField]
    protected string saveSubDirName = "SavesDir";

    /// <summary>
    /// The first instance subscribes to player and boss callbacks, loads saved data and caches item
    /// prefabs; any later instance removes only its component, leaving its GameObject alive.
    /// </summary>
    private void Awake()
    {
        // Never accept more than one instance.
        if(mInstance == null)
        {
            instance = this as GameSessionManager;

            // Dont drestroy on load.
            DontDestroyOnLoad(gameObject);

            // Listen for player joined callbacks
            PlayerActionManager.playerJoinedListeners += OnPlayerJoined;

            // Listen for boss callbacks.
            TroopManager.instance.bossKilledListeners += OnBossKilled;

            // Subscribe to when saved data is loaded.
            SaveGameData.LoadSavedData(saveSubDirName, 0, OnSavedDataLoaded);

            // Initialize items
            InitializeItems();
        }
        else if(mInstance != this)
        {
            Destroy(this);
        }
    }

    private void OnDestroy()
    {
        // Only the registered instance unsubscribes, so a destroyed duplicate never detaches the
        // live instance's handlers.
        if(mInstance == this)
        {
            mInstance = null;
            PlayerActionManager.playerJoinedListeners -= OnPlayerJoined;

            // Checked through instanceAvailable so teardown does not create a new TroopManager
            // just to unsubscribe.
            if (TroopManager.instanceAvailable)
            {
                TroopManager.instance.bossKilledListeners -= OnBossKilled;
            }
        }
    }

    public void StartNewSession(GameMode gameMode, string sceneName = "")
    {
        // Prevent from starting a new session while one is already underway.
        // Only new sessions that start for MAIN MENU scene, after current session's score
        // have been saved.
        if (state == SessionState.Started)
        {
            return;
        }

        state = SessionState.Started;

        // Update game mode on setup manager.
        gameMode = GameSetupManager.instance.SetGameMode(gameMode);

        // Invoke on listener ONLY after game mode has been
        // set on setup manager.
        if (startListeners != null)
        {
            startListeners(gameMode);
        }

        GameSetupManager.instance.StartSessionInScene(sceneName);

        // Session time is measured from here on InGameTime, not from when the scene finishes
        // loading.
        startSessionTime = InGameTime.time;

        // Prepare next session save data - needs to be done
        // on session start because game controller might be null
        // on callbacks.
        SaveGameData.LoadSavedData(saveSubDirName, 0, null);

        // Increase current session's number of plays.
        // Doing this here because PreferencesManager, where sessions played were,
        // might be null at callbacks.
        if (sessionData != null)
        {
            // Increments only if saved data was already loaded; with no data yet the count is not
            // advanced for this session.
            sessionData.IncreaseSessionsPlayed();
        }
    }

    public void EndCurrentSession()
    {
        // Instance is not available or session has not started yet, abort
        // On game end, due to effect/sound delays multiple calls
        // might happen (ex after scripted fail state). For now only process if in Started state.
        if (state != SessionState.Started)
        {
            return;
        }

        // Totals are frozen before the state flips, because the current* getters return totals
        // once state is Ended.
        totalSessionTime = currentSessionTime;
        totalInGameTime = currentInGameTime;

        // Save gained info on game over. No need to do an extensive check - @see SaveGameData.IncreaseXX methods
        // and internal save data are only available for selected profiles.
        if (sessionData != null)
        {
            sessionData.AddInGameTime(totalInGameTime);
            sessionData.AddSessionTime(totalSessionTime);

            sessionData.SaveData(null);
        }

        SavePlayersPerksForNewSession();

        // State is set to Ended before listeners run, so they already read frozen times.
        state = SessionState.Ended;

        // Content locked by play time is checked again now that this session's time counts.
        ContentLockerManager.instance.CheckContentUnlocked();

        if (endListeners != null)
        {
            endListeners.Invoke();
        }
    }

    public void OnLevelStarted()
    {
        // Level time accumulates on top of totalInGameTime, so several levels in one session add
        // up.
        startInGameTime = InGameTime.time;
    }

    public void OnLevelEnded()
    {
        totalInGameTime = currentInGameTime;
    }

    protected void OnSavedDataLoaded(SaveGameData saveData)
    {
        sessionData = saveData;
    }

    // Called on manager destruction/reset (ex GameSetupManager)
    public void ResetData()
    {
        ResetBossData();
        ResetItemsData();

        currentCityArea = -1;
        lastPlayersPosition = Vector3.zero;
        restorePositionOnPlayerJoined = false;

        // Clear items and stores
        // Note: supposes items assigned to areas are on this GameObject
        var itemsIterator = itemsPerDistrict.GetEnumerator();

        while(itemsIterator.MoveNext())
        {
            foreach (var item in itemsIterator.Current.Value)
            {
                if(item != null)
                {
                    // Area items are instances parented to this manager, so they must be destroyed
                    // here or they persist across scenes.
                    Destroy(item.gameObject);
                }
            }
        }

        itemsPerDistrict.Clear();
        storesPerArea.Clear();
        storesInventories.Clear();

        InitializeItems();
    }

    /* ============================================================
     * Stores & Inventory
     */

    [Header("Stores & inventories management")]
    [SerializeField]
    protected int initialAvailableItems = 3;

    [SerializeField]
    protected int initialUnlockedItems = 1;

    [SerializeField]
    protected int itemsAvailablePerDistrict = 2;

    [SerializeField]
    protected int itemsUnlockedPerDistrict = 1;

    protected List<StoreInventory> storesInventories = new List<StoreInventory>(10);
    protected Dictionary<int, StoreInventory[]> storesPerArea = new Dictionary<int, StoreInventory[]>(3);

    // Dictionary keys represent areas.
    protected Dictionary<int, ItemOnSale[]> itemsPerDistrict = new Dictionary<int, ItemOnSale[]>(3);

    // Common items are available everywhere
    protected List<ItemOnSale> itemsUnavailable = new List<ItemOnSale>(10);
    protected List<ItemOnSale> commonItems = new List<ItemOnSale>(10);

    // Factors for items costs, additional spendings will cause costs to increase for the same items
    protected Dictionary<ItemOnSale.Category, float> categoriesToFactors = new Dictionary<ItemOnSale.Category, float>(0);
    protected Dictionary<ItemOnSale, float> itemsToFactors = new Dictionary<ItemOnSale, float>(0);

    // playerid to items - owned by player
    protected Dictionary<int, List<ItemOnSale>> playersIdsToItems = new Dictionary<int, List<ItemOnSale>>();

    /* 
     * Non-setable InternalInventory
     */

    protected void InitializeItems()
    {
        // Every prefab under Resources/Items must carry an ItemOnSale component, since it is used
        // without a null check.
        GameObject[] itemsPrefabs = Resources.LoadAll<GameObject>("Items");

        // Cache all item types.
        itemsUnavailable = new List<ItemOnSale>(itemsPrefabs.Length);
        commonItems = new List<ItemOnSale>(4);

        for (int itemIndex = 0; itemIndex < itemsPrefabs.Length; itemIndex ++)
        {
            // Only need one script component per resource - to discriminate it for level based unlocking.
            ItemOnSale itemScript = itemsPrefabs[itemIndex].GetComponent<ItemOnSale>();

            // Ignore excluded items
            if (itemScript.excludeFromBuild) { continue; }

            if (itemScript.isCommon)
            {
                // Common items go into every store and are never drawn into an area's random pool.
                commonItems.Add(itemScript);

                // Make sure it's unlocked
                itemScript.hiddenAtStart = false;
            }
            else
            {
                // Non-common items form the pool drawn from per area; each is removed once drawn,
                // so no item appears in two areas.
                itemsUnavailable.Add(itemScript);

                // Make sure item stays invisible/hidden on scene start.
                itemScript.hiddenAtStart = true;
            }
        }
    }

    public bool IsSessionOld(int sessionID_)
    {
        return sessionID_ != sessionID;
    }

    /* 
     * Inventory available for a store within the specified area
     * Returned inventories are available for continuous shopping (items are not removed).
     */
    public StoreInventory[] StoreInventoriesAtArea(int numberOfStores, int areaIndex)
    {
        if (numberOfStores == 0 || areaIndex < 0)
        {
            return new StoreInventory[0];
        }

        // At a certain area, stores inventories are created only once, then they are cached.
        // This is by design, to continuous sale of same items without "seeing them" and by limiting 
        // the max number of items sold from a store to an area.
        if(storesPerArea.ContainsKey(areaIndex))
        {
            return storesPerArea[areaIndex];
        }

        // Builds the area's items first, which may create instances and fill earlier areas
        // recursively.
        List<StoreInventory> resultInventories = new List<StoreInventory>(numberOfStores);
        ItemOnSale[] availableItems = AvailableItemsAtArea(areaIndex);

        int itemIndex = 0;

        // Lock/unlock items on stores to meet level requirements.
        // Procedural content, based on availability per area.
        // A common item will be added to all stores. Common item are available ALWAYS.
        // Items set must preserve the same relative order on the same areas (otherwise duplicate assets will occur and performance will drop. Popping might also show).

        for (int storeIndex = 0; storeIndex < numberOfStores; storeIndex ++)
        {
            StoreInventory controller = new StoreInventory();

            // Every store gets the full set of area items, but only a slice is unlocked below.
            controller.AddItemsSet(commonItems);
            controller.AddItemsSet(availableItems);

            int rangeLength = 0;

            // Splits the remaining items evenly over the remaining stores, flooring; e.g. 7 items
            // over 3 stores gives 2, 2, 3, so no item is skipped and none is unlocked twice.
            rangeLength = Mathf.FloorToInt((float)(availableItems.Length - itemIndex) / (numberOfStores - storeIndex));

            for (int index = 0; index < rangeLength; index ++)
            {
                // The modulo never wraps in practice since the slices sum to at most the item
                // count; with zero items the slice length is 0 and the loop is not entered.
                int itemArrayIndex = (itemIndex + index) % availableItems.Length;

                controller.UnlockItem(availableItems[itemArrayIndex]);
            }

            itemIndex += rangeLength;
            storesInventories.Add(controller);
            resultInventories.Add(controller);
        }

        StoreInventory[] resultInventoriesArray = resultInventories.ToArray();

        // Cache inventories.
        if(storesPerArea.ContainsKey(areaIndex))
        {
            storesPerArea[areaIndex] = resultInventoriesArray;
        }
        else
        {
            storesPerArea.Add(areaIndex, resultInventoriesArray);
        }

        // Free unused lists (auto GCed)
        return resultInventoriesArray;
    }

    /// <summary>
    /// Returns null when storeId is past the number of stores at this area.
    /// </summary>
    public StoreInventory StoreInventoryAtAreaForStoreId(int numberOfStores, int areaIndex, int storeId)
    {
        StoreInventory[] storeInventoriesAtArea = StoreInventoriesAtArea(numberOfStores, areaIndex);

        if(storeInventoriesAtArea.Length <= storeId)
        {
            return null;
        }

        return storeInventoriesAtArea[storeId];
    }

    /* Available items for a given district/area
     * Items of an area include the items of all previous areas.
     */
    public ItemOnSale[] AvailableItemsAtArea(int areaIndex)
    {
        if(areaIndex < 0)
        {
            return new ItemOnSale[0];
        }

        if(itemsPerDistrict.ContainsKey(areaIndex))
        {
            return itemsPerDistrict[areaIndex];
        }

        // Get previous area buys.
        ItemOnSale[] previousAreaBuys = AvailableItemsAtArea(areaIndex - 1);

        // Could add a formula to ease items amount and complexity
        int itemsInArea = initialAvailableItems + (areaIndex * itemsAvailablePerDistrict);
        itemsInArea = Mathf.Min(itemsInArea, itemsUnavailable.Count);

        // Compose new array containing previous area buys and required items for this area.
        ItemOnSale[] result = new ItemOnSale[itemsInArea + previousAreaBuys.Length];

        int index = 0;

        for (; index < itemsInArea; index ++)
        {
            // In case no more items (unlocked, availale) are available
            if(itemsUnavailable.Count == 0)
            {
                break;
            }

            int itemIndex = UnityEngine.Random.Range(0, itemsUnavailable.Count);
			// Instances are parented to this manager so they survive scene loads and ResetData can
			// destroy them.
			result [index] = GARNOVO.GameObjectUtils.Instantiate<ItemOnSale> (itemsUnavailable [itemIndex].gameObject, true, this.transform);

            itemsUnavailable.RemoveAt(itemIndex);
        }

        // Copy items from previous area.
        System.Array.Copy(previousAreaBuys, 0, result, index, previousAreaBuys.Length);

        // Cache buys.
        itemsPerDistrict[areaIndex] = result;

        // Choose the startup unlocked items
        int startingUnlocked = Mathf.Min(areaIndex == 0 ? initialUnlockedItems : itemsUnlockedPerDistrict, itemsInArea);
        int unlocked = 0;
        index = 0;

        // Unlocks a few random still-hidden items from the whole result, including earlier areas;
        // area 0 uses initialUnlockedItems.
        for (; index < startingUnlocked; index ++)
        {
            unlocked = UnityEngine.Random.Range(0, result.Length);

            // Choose rest or prev area items so no unlocked items are lost.
            for (int itemIndex = 0; itemIndex < result.Length; itemIndex ++)
            {
                // Probe offset grows cumulatively (0,1,3,6...), so not every slot is guaranteed to
                // be visited before giving up.
                unlocked = (unlocked + itemIndex) % result.Length;

                ItemOnSale resultItem = result[unlocked];

                // Skips null slots left when the pool ran out and items already revealed.
                if (resultItem != null && resultItem.hiddenAtStart)
                {
                    resultItem.hiddenAtStart = false;
                    break;
                }
            }
        }

        return result;
    }

    // areaId - 0-2
    public HashSet<ItemOnSale> ItemsInStoresAtArea(int areaId)
    {
        // Returns an empty set for areas whose stores were never generated.
        if(!storesPerArea.ContainsKey(areaId))
        {
            return new HashSet<ItemOnSale>();
        }

        StoreInventory[] areaStoreInventories = storesPerArea[areaId];

        HashSet<ItemOnSale> allItems = new HashSet<ItemOnSale>();

        for (int index = 0; index < areaStoreInventories.Length; index ++)
        {
            StoreInventory inventoryController = areaStoreInventories[index];

            allItems.UnionWith(inventoryController.allItemsSet);
        }

        return allItems;
    }

    // shopId - store Id from shop - its Item Static Controller script "GetStoreId()"
    public StoreInventory InventoryForStore(int shopId)
    {
        for (int index = 0; index < storesInventories.Count; index ++)
        {
            if (storesInventories[index].storeId == shopId)
            {
                return storesInventories[index];
            }
        }

        return null;
    }

    // Unlocks until the end of the session. Next session will check lockids + starting items to unlock new items.
    public void UnlockItem(ItemOnSale item)
    {
        if(item == null)
        {
            return;
        }

        itemsUnavailable.Remove(item);

        // Make sure we unhide the item, if ever hidden.
        item.hiddenAtStart = false;

        for (int index = 0; index < storesInventories.Count; index ++)
        {
            storesInventories[index].UnlockItem(item);
        }
    }

    // Returns storeId from given item
    public int StoreIDForItem(ItemOnSale item, int areaId)
    {
        if(!storesPerArea.ContainsKey(areaId))
        {
            return -1;
        }

        StoreInventory[] storeInventories = storesPerArea[areaId];

        for (int index = 0; index < storeInventories.Length; index ++)
        {
            if(storeInventories[index].HasItem(item, true))
            {
                return storeInventories[index].storeId;
            }
        }

        return -1;
    }

    // Resets data.
    // Called from ResetData, do not call directly.
    public void ResetItemsData()
    {
        itemsToFactors.Clear();
        categoriesToFactors.Clear();        
    }

    // Will apply items, set and category factor
    public int ItemCostForPlayer(ItemOnSale item, int playerID)
    {
        if(item == null)
        {
            return 0;
        }

        float factorItem = CostFactorForItem(item);
        float factorCat = CostFactorForItemCategory(item.category);

        if(costListeners != null)
        {
            costListeners(item, playerID, ref factorItem, ref factorCat);
        }

        // Price is base cost times item factor times category factor, rounded; e.g. cost 100,
        // factors 1.2 and 1.5 give 180. Listeners may change either factor first.
        return Mathf.RoundToInt((float)item.cost * factorItem * factorCat);
    }

    public float CostFactorForItem(ItemOnSale item)
    {
        if (item == null)
        {
            return 1f;
        }

        float factorItem = 1;

        // Reading a factor also records the default 1 for unseen items, so the dictionary fills on
        // lookups.
        if(itemsToFactors.ContainsKey(item))
        {
            factorItem = itemsToFactors[item];
        }
        else
        {
            itemsToFactors.Add(item, factorItem);
        }

        return factorItem;
    }

    public float CostFactorForItemCategory(ItemOnSale.Category category)
    {        
        float factorCat = 1;

        if(categoriesToFactors.ContainsKey(category))
        {
            factorCat = categoriesToFactors[category];
        }
        else
        {
            categoriesToFactors.Add(category, factorCat);
        }

        return factorCat;
    }

    public void ModifyCostFactorForItem(ItemOnSale item, float factor)
    {
        if(item == null)
        {
            return;
        }

        // Factors are clamped at 0, so a price can drop to 0 but never go negative.
        itemsToFactors.AddOrReplace(item, Mathf.Max(0f, factor));
    }

    public void ModifyCostFactorForCategory(ItemOnSale.Category category, float factor)
    {
        categoriesToFactors.AddOrReplace(category, Mathf.Max(0f, factor));
    }

    public List<ItemOnSale> ItemsOwnedByPlayer(int playerId)
    {
        if (playersIdsToItems.ContainsKey(playerId))
        {
            return playersIdsToItems[playerId];
        }

        return null;
    }

    public void ItemPurchasedForPlayer(ItemOnSale item, int playerId)
    {
        if(item == null)
        {
            return;
        }

        List<ItemOnSale> availableItems = null;

        if(!playersIdsToItems.ContainsKey(playerId))
        {
            availableItems = new List<ItemOnSale>();
            playersIdsToItems.Add(playerId, availableItems);
        }
        else
        {
            availableItems = playersIdsToItems[playerId];
        }

        availableItems.Add(item);
        // Purchases are appended, so buying the same item twice lists it twice for the player.
        playersIdsToItems[playerId] = availableItems;

        // Listeners run before the item is unlocked in the stores.
        if (itemSoldListeners != null)
        {
            itemSoldListeners(item, playerId);
        }

        // Unlock item
        UnlockItem(item);
    }

    public void PerkPurchasedForPlayer(PerkItemOnSale item, int playerId)
    {
        ItemPurchasedForPlayer(item, playerId);
    }

    /* Area management and cost factor
     * GameSessionManager may be split in the future, but I wanted to keep it to 
     * the minimun on refactors, so the city level creation code only is touched
     * to move data to this class.
     */

    // Current City Area - used for items cost and spawning from
    protected int mCurrentCityArea = -1;

	public int currentCityArea
    {
        get
        {
            return mCurrentCityArea;
        }

        set
        {
            // Listeners fire only on an actual change; PlayerEnteredArea resets the field to force
            // a notification.
            if(mCurrentCityArea == value)
            {
                return;
            }

            mCurrentCityArea = value;

            if (areaListeners != null)
            {
                areaListeners(value);
            }
        }
    }

    public delegate void AreaListeners(int newArea);
    public static AreaListeners areaListeners;

    protected void OnPlayerJoined(PlayerActionManager player)
    {
        if(restorePositionOnPlayerJoined)
        {
            // Restores the position saved before a non-overworld mission once the player joins
            // again.
            player.transform.position = lastPlayersPosition;
        }

        PlayerEnteredArea(player, true);

        // restore player's perks, if true
        RestorePerksForPlayer(player);
	}

    public void MissionWillStart(Mission mission)
    {
        restorePositionOnPlayerJoined = false;

        // Only store player location if not in overworld.
		switch (mission.missionType)
		{
            case Mission.MissionType.Outskirts:
            case Mission.MissionType.Map:
            case Mission.MissionType.Tutorial:
                break;

            default:
                StoreLastPlayersPosition();
                break;
        }
	}

    public void MissionEnded(Mission mission, float timeSpent)
    {
        // Add boss kill count to persistant memory.
        if (mission.state == Mission.State.Success)
        {
            // Boss kills during a mission are only made permanent on success; on any other outcome
            // they are discarded below.
            bossesKilled = mBossesKilled + pendingBossesKilled;

            // Add session specific data, for current scene session.
            var pendingIt = pendingBossTypesToTimesKilled.Keys.GetEnumerator();

            while (pendingIt.MoveNext())
            {
                TroopType bossType = pendingIt.Current;
                // Get and AddIntValue are dictionary helpers used here to read and add counts per
                // boss type.
                int timesKilled = pendingBossTypesToTimesKilled.Get(bossType);

                if (timesKilled > 0)
                {
                    bossTypesToTimesKilled.AddIntValue(bossType, timesKilled);
                }
            }
        }

        // Reset pending boss info.
        pendingBossesKilled = 0;
        pendingBossTypesToTimesKilled.Clear();
    }

    public void MapLevelWillStart(Mission mission)
    {
        if(mission != null && mission.missionType != Mission.MissionType.Outskirts)
        {
            restorePositionOnPlayerJoined = true;
        }
    }

    protected void StoreLastPlayersPosition()
    {
        PlayerActionManager[] players = PlayerActionManager.GetPlayers();

        if(players.Length > 0)
        {
            lastPlayersPosition = players[0].transform.position;
        }
    }

    // Localization key for the name of the current city area
    public static string CurrentCityAreaNameKey()
    {
        if (!instanceAvailable)
        {
            return "CITY_ZONE_UNDETERMINED";
        }

        // Areas 0 to 3 have dedicated keys; any other value, including -1, maps to the
        // undetermined key.
        switch (instance.currentCityArea)
        {
            case 0:
                return "CITY_ZONE_CORE";

            case 1:
                return "CITY_ZONE_INDUSTRIAL";

            case 2:
                return "CITY_ZONE_SUBURB";

            case 3:
                return "CITY_ZONE_RESIDENTIAL";

            default:
                return "CITY_ZONE_UNDETERMINED";
        }
    }

    // Localization key for the description of the current city area
    public static string CurrentCityAreaDescriptionKey()
    {
        return CurrentCityAreaNameKey() + "_DESC";
    }

    // Timers
    public float startSessionTime
    {
        get;
        protected set;
    }

    public float totalSessionTime
    {
        get;
        protected set;
    }

    public float currentSessionTime
    {
        get
        {
            // After the session ends this stays fixed at the value frozen in EndCurrentSession.
            if (state == SessionState.Ended)
            {
                return totalSessionTime;
            }

            return InGameTime.time - startSessionTime;
        }
    }

    public float startInGameTime
    {
        get;
        protected set;
    }

    public float totalInGameTime
    {
        get;
        protected set;
    }

    public float currentInGameTime
    {
        get
        {
            if (state == SessionState.Ended)
            {
                return totalInGameTime;
            }

            // Elapsed time of the current level plus time from earlier levels; e.g. started at 50,
            // now 80, earlier 100 gives 130.
            return InGameTime.time - startInGameTime + totalInGameTime;
        }
    }

    // Bosses information - this instance is in charge of storing persistant data
    // about how many times the player has killed for a boss.

    // Persistant boss types-to-times-killed information
    protected Dictionary<TroopType, int> bossTypesToTimesKilled = new Dictionary<TroopType, int>(8, TroopTypeComparer.Default);

    // Holds information about the current scene.
    protected Dictionary<TroopType, int> pendingBossTypesToTimesKilled = new Dictionary<TroopType, int>(8, TroopTypeComparer.Default);

    protected int mBossesKilled;
    protected int pendingBossesKilled;

	public int bossesKilled
    {
        get
        {
            // Counts include kills pending in the current mission, even though those may still be
            // discarded.
            return mBossesKilled + pendingBossesKilled;
        }

        protected set
        {
            mBossesKilled = value;
        }
    }

	protected void OnBossKilled(Troop troop)
    {
		if (troop == null)
        {
            return;
        }

        // Update boss type to times killed count.
        pendingBossTypesToTimesKilled.AddIntValue(troop.type, 1);

        // Update kill counter.
        pendingBossesKilled++;
    }

    protected void ResetBossData()
    {
        bossTypesToTimesKilled.Clear();
        bossesKilled = 0;

        // Reset current scene counters
        pendingBossTypesToTimesKilled.Clear();
        pendingBossesKilled = 0;
    }

    public int TimesBossKilled(TroopType troopType)
    {
        return bossTypesToTimesKilled.Get(troopType) + pendingBossTypesToTimesKilled.Get(troopType);
    }

    // Players perks management across different levels/sessions

    [Header("Perks preserved")]
    [Tooltip("How many perks are preserved, so the player can select new perks on start form these ones")]
    [SerializeField]
    protected int perksPreservedOnGameEnded = 3;

    protected Dictionary<int, List<int>> playersToPerksIDToSelect = new Dictionary<int, List<int>>();
    protected Dictionary<int, List<int>> playersToPerksIDPreserved = new Dictionary<int, List<int>>();

    public int PlayersWithPerksPending()
    {
        return playersToPerksIDToSelect.Count;
    }

    // Perk IDs restored for a player when the player joins
    public void AssignPerkIDsToSave(int playerID, List<int> perkIDs)
    {
        if (playersToPerksIDPreserved.ContainsKey(playerID))
        {
            playersToPerksIDPreserved[playerID] = perkIDs;
        }
        else
        {
            playersToPerksIDPreserved.Add(playerID, perkIDs);
        }

        // The player has chosen, so the perks are no longer pending for them: they are offered once.
        playersToPerksIDToSelect.Remove(playerID);
    }

    // Get perk IDs to preselect new perk levels for a player
    public List<int> PerkIDsSelectedForPlayer(int playerID)
    {
        if(playersToPerksIDToSelect.ContainsKey(playerID))
        {
            return playersToPerksIDToSelect[playerID];
        }

        return new List<int>();
    }

    // Find skill-category based perks only, store random ones
    // Called when a session has ended
    protected void SavePlayersPerksForNewSession()
    {
        // The whole selection is replaced each session end; players without skill perks get no
        // entry.
        Dictionary<int, List<int>> newSave = new Dictionary<int, List<int>>();

        if (!PerksManager.instanceAvailable)
            return;
        
        PerksManager perksInstance = PerksManager.instance;

        foreach (var p in PlayerActionManager.GetPlayers())
        {
            if (p == null)
            {
                continue;
            }

            // available skills only
            var perks = perksInstance.PerksGrantedToPlayer(p, GenericPerk.PerkCategory.Skill, PlayerActionManager.PlayerScope.Character | PlayerActionManager.PlayerScope.Tank | PlayerActionManager.PlayerScope.Vehicle);
            // Keeps at most perksPreservedOnGameEnded random distinct perks, fewer if the player
            // has fewer; e.g. 5 perks with the default 3 keeps 3.
            int perkIDsAmount = Mathf.Min(perksPreservedOnGameEnded, perks.Count);
            List<int> ids = new List<int>(perkIDsAmount);

            for (int i = 0; i < perkIDsAmount; i++)
            {
                int randomIndex = UnityEngine.Random.Range(0, perks.Count);
                PerksManager.PerkLevelInfo perkToPreserve = perks[randomIndex];
              
                ids.Add(perkToPreserve.perkID);
                // Removing the chosen entry stops the same perk being picked twice; this changes
                // the list returned by PerksManager.
                perks.RemoveAt(randomIndex);
            }

            if(ids.Count > 0)
            {
                newSave.Add(p.playerID, ids);
            }
        }

        playersToPerksIDToSelect = newSave;
    }

    private void RestorePerksForPlayer(PlayerActionManager player)
    {
        if(!playersToPerksIDPreserved.ContainsKey(player.playerID))
        {
            return;
        }

        List<int> storedPerksIDs = playersToPerksIDPreserved[player.playerID];

        if (!PerksManager.instanceAvailable)
            return;

        PerksManager perksInstance = PerksManager.instance;

        for(int i = 0; i < storedPerksIDs.Count; i ++)
        {
            GenericPerk perk = perksInstance.GetPerkFromID(storedPerksIDs[i]);

            if(perk == null)
            {
                continue;
            }            

            perksInstance.SelectPerkForPlayer(player, perk);
        }

        // Restoration happens once per player; later joins with the same ID restore nothing.
        playersToPerksIDPreserved.Remove(player.playerID);
    }

    /////////////////////////////////
        
    protected int width;
    protected int height;
    protected Bounds levelBounds;
    protected Vector2 cellSize = Vector2.zero;

    // a logical map representing the city layout
    // index representation
    // y * width + x
    protected CityStructureCreator.NodeInfo[] map = new CityStructureCreator.NodeInfo[0];

    // Count of how many different areas are available
    public int numberOfAreas
    {
        get;
        protected set;
    }

    /// <summary>
    /// Supports future improvement of level code re-using data.
	/// Only one level is played per game
    /// </summary>
    /// <param name="map_">the cached level nodes</param>
    /// <param name="width_">the width of the map in nodes</param>
    /// <param name="height_">the height of the map in nodes</param>
    /// <param name="cellSize_">the size of each cell in world size</param>
    /// <param name="levelBounds_">the entire level bounds</param>
    /// <param name="numberOfAreas_">the number of "islands" found in the lavout</param>
    /// <param name="finalPosition_">the location of the end point - here the player is teleported downt on the sewers</param>
	public void AssignMapInfo(CityStructureCreator.NodeInfo[] map_, int width_, int height_, Vector2 cellSize_, Bounds levelBounds_, int numberOfAreas_, Vector2 finalPosition_)
    {
        map = map_;
        width = width_;
        height = height_;
        cellSize = cellSize_;
        levelBounds = levelBounds_;
        numberOfAreas = numberOfAreas_;
        finalPosition = finalPosition_;
    }

    /// <summary>
    /// Returns the last level bounds
    /// </summary>
    /// <param name="width_">width of the logical map in nodes</param>
    /// <param name="height_">height of the map in nodes</param>
    /// <param name="cellSize_">the world size of each cell in build mode</param>
    /// <param name="levelBounds_">the entire city's level bounds</param>
    /// <param name="finalPosition_">the location of the end point</param>
    /// <returns>the nodes</returns>
	public CityStructureCreator.NodeInfo[] GetCurrentMapInfo(ref int width_, ref int height_, ref Vector2 cellSize_, ref Bounds levelBounds_, ref Vector2 finalPosition_)
    {
        width_ = width;
        height_ = height;
        cellSize_ = cellSize;
        levelBounds_ = levelBounds;
        finalPosition_ = finalPosition;

        return map;
    }

    /// <summary>
    /// Returns the area ID for a certain position in the level
    /// </summary>
    /// <param name="position">the world position</param>
    /// <returns>the nodes area ID, if node found</returns>
	public int AreaIDForPosition(Vector3 position)
    {
		if (map.Length == 0)
		{
            return -1;
        }

        // clamp it to the level's bounds
        position = Vector3.Max(position, levelBounds.min);
        position = Vector3.Min(position, levelBounds.max);

        // global coords
        int x = Mathf.Clamp(Mathf.RoundToInt(position.x / cellSize.x), 0, width - 1);
        int y = Mathf.Clamp(Mathf.RoundToInt(position.y / cellSize.y), 0, height - 1);

        // Row-major index y * width + x; the map length must be width * height.
        CityStructureCreator.NodeInfo node = map[y * width + x];
		
        if (node != null)
		{
            return node.areaID;
        }

        // default retunr undefined
        return -1;
    }

    public Vector3 PositionForCoordinates(int x, int y)
    {
        return new Vector3(x * cellSize.x, y * cellSize.y, 0);
    }

    public Vector3 FinalPosition()
    {
        return finalPosition;
    }

    protected Vector2 finalPosition = Vector2.zero;
    protected Vector3 lastPlayersPosition = Vector3.zero;

    /// <summary>
    /// Update the player's area based on its position
    /// (usually called when ferrying or spawning
    /// </summary>
    /// <param name="player">the player</param>
    /// <param name="forceUpdate">if true, will not take in consideration the existing area</param>
    public void PlayerEnteredArea(PlayerActionManager player, bool forceUpdate = false)
    {
		// Only the Vehicle scope changes the current area; other scopes leave it untouched.
		if (player == null || player.scope != PlayerActionManager.PlayerScope.Vehicle)
        {
            return;
        }

        if(forceUpdate)
        {
            // Always reset it to default, in case old value is the same
            // as the new one.
            mCurrentCityArea = -1;
        }

        currentCityArea = AreaIDForPosition(player.transform.position);
    }
}

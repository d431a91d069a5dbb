/*
 * Keeps, for one player id, the weapon triggerers created from purchased weapon items, and which
 * of them is equipped in each role for each player scope. Purchased originals are parented to the
 * inventory object and kept inactive. Equipping a close combat, basic, secondary or support weapon
 * stores the original for its scope. When that scope matches the player's current one, the player
 * also receives a fresh clone, linked to the original through a WeaponProxyDuplicator. Auxiliary
 * weapons are given to the player uncloned. Inventories register in a static list in Awake, are
 * found or created by InventoryForPlayerID, and persist across scene loads once Start has run.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handles what weapons a player can and cannot use, and what weapons are currently equipped.
/// </summary>
public class CharacterInventory : MonoBehaviour
{
    public delegate void OnWeaponChanged(WeaponAttackTriggerer previous, WeaponAttackTriggerer current);

    public int playerID;

    /// <summary>
    /// Cached clones handed to the player, one per role, made from the original stored for the
    /// player's scope; the current* dictionaries below hold the inventory-side originals.
    /// </summary>
    protected WeaponAttackTriggerer actualCloseCombatWeapon;
    protected WeaponAttackTriggerer actualBasicWeapon;
    protected WeaponAttackTriggerer actualSecondaryWeapon;
    protected WeaponAttackTriggerer actualSupportWeapon;

    public OnWeaponChanged basicWeaponListeners;
    public OnWeaponChanged secondaryWeaponListeners;
    public OnWeaponChanged supportWeaponListeners;

    /// <summary>
    /// Static registry shared by all inventories; each adds itself in Awake. OnDestroy sets it to
    /// null when empty, which is why InventoryForPlayerID and Awake check for null.
    /// </summary>
    protected static List<CharacterInventory> inventories = new List<CharacterInventory>(2);
    /// <summary>
    /// Originals grouped by role, in the order they were created.
    /// </summary>
    protected Dictionary<WeaponItemOnSale.WeaponRole, List<WeaponAttackTriggerer>> triggerersByCategory = new Dictionary<WeaponItemOnSale.WeaponRole, List<WeaponAttackTriggerer>>();

    /// <summary>
    /// Originals equipped in each role, keyed by the scope they were equipped for.
    /// </summary>
    protected Dictionary<PlayerActionManager.PlayerScope, WeaponAttackTriggerer> currentCloseCombatWeapons = new Dictionary<PlayerActionManager.PlayerScope, WeaponAttackTriggerer>();
    protected Dictionary<PlayerActionManager.PlayerScope, WeaponAttackTriggerer> currentBasicWeapons = new Dictionary<PlayerActionManager.PlayerScope, WeaponAttackTriggerer>();
    protected Dictionary<PlayerActionManager.PlayerScope, WeaponAttackTriggerer> currentSecondaryWeapons = new Dictionary<PlayerActionManager.PlayerScope, WeaponAttackTriggerer>();
    protected Dictionary<PlayerActionManager.PlayerScope, WeaponAttackTriggerer> currentSupportWeapons = new Dictionary<PlayerActionManager.PlayerScope, WeaponAttackTriggerer>();

    /// <summary>
    /// Auxiliary originals per scope; one scope can hold several of them, without duplicates.
    /// </summary>
    protected Dictionary<PlayerActionManager.PlayerScope, List<WeaponAttackTriggerer>> currentAuxiliarWeapons = new Dictionary<PlayerActionManager.PlayerScope, List<WeaponAttackTriggerer>>();
    /// <summary>
    /// Maps each item to its single original triggerer, and the next map points that triggerer back
    /// to its role; EquipWeaponTriggerer ignores any triggerer missing from triggerersToRoles.
    /// </summary>
    protected Dictionary<ItemOnSale, WeaponAttackTriggerer> itemsToTriggerers = new Dictionary<ItemOnSale, WeaponAttackTriggerer>();
    protected Dictionary<WeaponAttackTriggerer, WeaponItemOnSale.WeaponRole> triggerersToRoles = new Dictionary<WeaponAttackTriggerer, WeaponItemOnSale.WeaponRole>();

    /// <summary>
    /// Filled as triggerers are created from items; OwnsItem consults it only for items marked
    /// oneTimePurchase.
    /// </summary>
    public HashSet<ItemOnSale> itemsPurchased = new HashSet<ItemOnSale>();

    /// <summary>
    /// The player which this inventory belongs too.
    /// </summary>
    public PlayerActionManager player
    {
        get;
        protected set;
    }

    /// <summary>
    /// The weapon currently used for close combat.
    /// </summary>
    public WeaponAttackTriggerer currentCloseCombatWeapon
    {
        get
        {
            // Null until a weapon of this role has been equipped for the player's current scope.
            if (player == null || !currentCloseCombatWeapons.ContainsKey(player.scope))
            {
                return null;
            }

            // The clone is made on first read and cached, and the other role getters below work
            // the same way; later reads return the same clone until a Set call for the player's
            // scope replaces it.
            if (actualCloseCombatWeapon == null)
            {
                actualCloseCombatWeapon = GetCloneWeaponTriggererForPlayer(currentCloseCombatWeapons[player.scope]);
            }

            return actualCloseCombatWeapon;
        }
    }

    /// <summary>
    /// The weapon currently used as the basic one.
    /// </summary>
    public WeaponAttackTriggerer currentBasicWeapon
    {
        get
        {
            if (player == null || !currentBasicWeapons.ContainsKey(player.scope))
            {
                return null;
            }

            if (actualBasicWeapon == null)
            {
                actualBasicWeapon = GetCloneWeaponTriggererForPlayer(currentBasicWeapons[player.scope]);
            }

            return actualBasicWeapon;
        }
    }

    /// <summary>
    /// The weapon currently used as the secondary one.
    /// </summary>
    public WeaponAttackTriggerer currentSecondaryWeapon
    {
        get
        {
            if (player == null || !currentSecondaryWeapons.ContainsKey(player.scope))
            {
                return null;
            }

            if (actualSecondaryWeapon == null)
            {
                actualSecondaryWeapon = GetCloneWeaponTriggererForPlayer(currentSecondaryWeapons[player.scope]);
            }

            return actualSecondaryWeapon;
        }
    }

    /// <summary>
    /// The weapon currently used as the support one.
    /// </summary>
    public WeaponAttackTriggerer currentSupportWeapon
    {
        get
        {
            if (player == null || !currentSupportWeapons.ContainsKey(player.scope))
            {
                return null;
            }

            if (actualSupportWeapon == null)
            {
                actualSupportWeapon = GetCloneWeaponTriggererForPlayer(currentSupportWeapons[player.scope]);
            }

            return actualSupportWeapon;
        }
    }

    /// <summary>
    /// Retrieves the weapon inventory for the given player id.
    /// </summary>
    /// <param name="id"></param>
    /// <returns>A CharacterInventory instance.</returns>
    public static CharacterInventory InventoryForPlayerID(int id)
    {
        // A null list means no inventory exists, so the search is skipped and a new inventory is
        // created below.
        if (inventories == null)
        {
            inventories = new List<CharacterInventory>(2);
        }
        else
        {
            for (int i = 0; i < inventories.Count; i++)
            {
                CharacterInventory currentInventory = inventories[i];

                if (currentInventory.playerID == id)
                {
                    // Fills in the player lazily, for an inventory created before its player
                    // existed.
                    if (currentInventory.player == null)
                    {
                        currentInventory.player = PlayerActionManager.GetPlayerForID(id);
                    }

                    return currentInventory;
                }
            }
        }

        // AddComponent runs Awake immediately, which registers the new inventory in the static
        // list; Start later keeps its object alive across scene loads.
        GameObject inventoryObj = new GameObject("Inventory_" + id);
        CharacterInventory newInventory = inventoryObj.AddComponent<CharacterInventory>();
        newInventory.playerID = id;
        newInventory.player = PlayerActionManager.GetPlayerForID(id);

        return newInventory;
    }

    /// <summary>
    /// Clears inventories on the scene, it does not reset their appearence and current weapon on the player (what is reset on player reset).
    /// </summary>
    public static void ResetData()
    {
        if (inventories == null)
        {
            return;
        }

        // Iterates over a copy because each inventory's OnDestroy removes it from the shared list.
        CharacterInventory[] inventoriesCopy = inventories.ToArray();

        foreach(CharacterInventory inventory in inventoriesCopy)
        {
            if (inventory != null)
            {
                Destroy(inventory.gameObject);
            }
        }
    }

    void Awake()
    {
        if (inventories == null)
        {
            inventories = new List<CharacterInventory>(2);
        }

        inventories.Add(this);
    }

    void Start()
    {
        // Resolves the player again even if InventoryForPlayerID already set it; DontDestroyOnLoad
        // then keeps the inventory and its child weapon originals across scene loads.
        player = PlayerActionManager.GetPlayerForID(playerID);
        DontDestroyOnLoad(gameObject);
    }

    void OnDestroy()
    {
        if (inventories.Contains(this))
        {
            inventories.Remove(this);
        }

        // The list is nulled once it is empty, which is why InventoryForPlayerID and Awake
        // recreate it when needed.
        if (inventories.Count == 0)
        {
            inventories = null;
        }
    }

    /// <summary>
    /// Adds a weapon item to the inventory, and replaces the current weapon if desired.
    /// </summary>
    /// <param name="weaponItem"></param>
    /// <param name="replace"></param>
    public void AddWeaponItem(WeaponItemOnSale weaponItem, bool replace = true)
    {
        // An item already owned is ignored, so a one-time item is added only once.
        if (weaponItem == null || OwnsItem(weaponItem))
        {
            return;
        }

        // With replace, the weapon is created and equipped into the item's own scope; otherwise it
        // is only created and stored, unequipped.
        if (replace)
        {
            EquipWeaponItem(weaponItem, weaponItem.scope);
        }
        else
        {
            GetWeaponTriggererFromItem(weaponItem);
        }
    }

    protected WeaponAttackTriggerer GetWeaponTriggererFromItem(WeaponItemOnSale weaponItem)
    {
        if (weaponItem == null)
        {
            return null;
        }
        else if (OwnsItem(weaponItem) && itemsToTriggerers.ContainsKey(weaponItem))
        {
            // Returns the existing original for an owned item instead of instantiating another
            // one.
            return itemsToTriggerers[weaponItem];
        }

        // Each new triggerer is a fresh instance taken from the item; a null instance leaves the
        // inventory unchanged.
        WeaponAttackTriggerer triggerer = weaponItem.GetWeaponTriggererInstance();

        if(triggerer == null)
        {
            return null;
        }

        if (triggerersByCategory.ContainsKey(weaponItem.role))
        {
            List<WeaponAttackTriggerer> triggerers = triggerersByCategory[weaponItem.role];
            triggerers.Add(triggerer);
        }
        else
        {
            List<WeaponAttackTriggerer> triggerers = new List<WeaponAttackTriggerer>(4);
            triggerers.Add(triggerer);
            triggerersByCategory.Add(weaponItem.role, triggerers);
        }

        // These registrations are what EquipWeaponTriggerer, IsItemEquipped and
        // GetWeaponTriggererForItem look up later.
        itemsPurchased.Add(weaponItem);
        itemsToTriggerers.Add(weaponItem, triggerer);
        triggerersToRoles.Add(triggerer, weaponItem.role);
        // Parented under the inventory so it shares the inventory's lifetime, and deactivated so
        // the stored original does not act in the scene.
        triggerer.gameObject.transform.parent = transform;
        triggerer.gameObject.SetActive(false);

        return triggerer;
    }

    /// <summary>
    /// Retrieve the weapon triggerer that is cloned from the given item (if it has been purchased).
    /// </summary>
    /// <param name="weaponItem"></param>
    /// <returns>A WeaponAttackTriggerer instance</returns>
    public WeaponAttackTriggerer GetWeaponTriggererForItem(WeaponItemOnSale weaponItem)
    {
        // Lookup only; unlike GetWeaponTriggererFromItem, this never creates a triggerer.
        if (weaponItem == null || !OwnsItem(weaponItem) || !itemsToTriggerers.ContainsKey(weaponItem))
        {
            return null;
        }

        return itemsToTriggerers[weaponItem];
    }

    /// <summary>
    /// Retrieves if the given item is equipped.
    /// </summary>
    /// <param name="item"></param>
    /// <returns>True if the item is equipped, false otherwise.</returns>
    public bool IsItemEquipped(ItemOnSale item)
    {
        // An item that is not a one-time purchase always returns false, since OwnsItem never
        // counts it.
        if (item == null || !OwnsItem(item))
        {
            return false;
        }

        if (!itemsToTriggerers.ContainsKey(item))
        {
            return false;
        }

        var weaponTriggerer = itemsToTriggerers[item];
        WeaponItemOnSale.WeaponRole role = triggerersToRoles[weaponTriggerer];

        // Only basic, secondary and support count as equipped; close combat and auxiliary weapons
        // return false. The stored originals for the player's scope are compared, not the clones.
        if (player != null && role != WeaponItemOnSale.WeaponRole.CloseCombat && weaponTriggerer == GetCurrentWeaponForRoleAndScope(role, player.scope))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Equips a defined item on the inventory.
    /// </summary>
    /// <param name="item"></param>
    public void EquipItem(ItemOnSale item)
    {
        if(item == null)
        {
            return;
        }
        
        // Weapon item.
        WeaponItemOnSale weaponItem = item as WeaponItemOnSale;

        // Only weapon items are handled; any other item type is ignored.
        if (weaponItem != null)
        {
            EquipWeaponItem(weaponItem, weaponItem.scope);
            return;
        }
    }

    /// <summary>
    /// Equips a defined weapon item (if it has been purchased).
    /// </summary>
    /// <param name="weaponItem"></param>
    protected void EquipWeaponItem(WeaponItemOnSale weaponItem, PlayerActionManager.PlayerScope weaponScope)
    {
        if (weaponItem == null)
        {
            return;
        }

        // Creates the original on the first equip if needed, so equipping also records the item as
        // purchased.
        EquipWeaponTriggerer(GetWeaponTriggererFromItem(weaponItem), weaponScope);
    }

    public void EquipWeaponTriggerer(WeaponAttackTriggerer triggerer, PlayerActionManager.PlayerScope weaponScope)
    {
        if(triggerer == null)
        {
            return;
        }

        // Only triggerers created from items in this inventory carry a role; anything else is
        // ignored.
        if (!triggerersToRoles.ContainsKey(triggerer))
        {
            return;
        }

        // Briefly activated while it is assigned and cloned, so the copy is made from an active
        // object, then deactivated again below, unless it went to the player itself as an
        // auxiliary weapon.
        triggerer.gameObject.SetActive(true);

        switch(triggerersToRoles[triggerer])
        {
            case WeaponItemOnSale.WeaponRole.CloseCombat: SetCloseCombatWeapon(triggerer, weaponScope); break;
            case WeaponItemOnSale.WeaponRole.Basic: SetBasicWeapon(triggerer, weaponScope); break;
            case WeaponItemOnSale.WeaponRole.Secondary: SetSecondaryWeapon(triggerer, weaponScope); break;
            case WeaponItemOnSale.WeaponRole.Support: SetSupportWeapon(triggerer, weaponScope); break;
            case WeaponItemOnSale.WeaponRole.Auxiliar: AddAuxiliarWeapon(triggerer, weaponScope); break;
        }

        // Afterward, only an auxiliary original equipped for the player's current scope stays
        // active, because that original itself went to the player; every other original goes back
        // to inactive storage.
        triggerer.gameObject.SetActive(triggerersToRoles[triggerer] == WeaponItemOnSale.WeaponRole.Auxiliar && player != null && player.scope == weaponScope);
    }

    /// <summary>
    /// Retrieve the current equipped weapon for a given category.
    /// </summary>
    /// <param name="role"></param>
    /// <returns>A WeaponAttackTriggerer instance</returns>
    public WeaponAttackTriggerer GetCurrentWeaponForRole(WeaponItemOnSale.WeaponRole role)
    {
        // Returns the player-side clones for the current scope; Auxiliar has no single current
        // weapon and yields null.
        switch (role)
        {
            case WeaponItemOnSale.WeaponRole.CloseCombat: return currentCloseCombatWeapon;
            case WeaponItemOnSale.WeaponRole.Basic: return currentBasicWeapon;
            case WeaponItemOnSale.WeaponRole.Secondary: return currentSecondaryWeapon;
            case WeaponItemOnSale.WeaponRole.Support: return currentSupportWeapon;
        }

        return null;
    }

    public WeaponAttackTriggerer GetCurrentWeaponForRoleAndScope(WeaponItemOnSale.WeaponRole role, PlayerActionManager.PlayerScope weaponScope)
    {
        // Returns stored originals, not clones, for any scope; Auxiliar leaves the dictionary
        // null, so the result is null.
        Dictionary<PlayerActionManager.PlayerScope, WeaponAttackTriggerer> weaponDict = null;

        switch (role)
        {
            case WeaponItemOnSale.WeaponRole.CloseCombat: weaponDict = currentCloseCombatWeapons; break;
            case WeaponItemOnSale.WeaponRole.Basic: weaponDict = currentBasicWeapons; break;
            case WeaponItemOnSale.WeaponRole.Secondary: weaponDict = currentSecondaryWeapons; break;
            case WeaponItemOnSale.WeaponRole.Support: weaponDict = currentSupportWeapons; break;
        }

        if (weaponDict != null && weaponDict.ContainsKey(weaponScope))
        {
            return weaponDict[weaponScope];
        }

        return null;
    }

    /// <summary>
    /// Gives the same result as GetCurrentWeaponForRole.
    /// </summary>
    public WeaponAttackTriggerer GetActiveWeaponForRole(WeaponItemOnSale.WeaponRole role)
    {
        switch (role)
        {
            case WeaponItemOnSale.WeaponRole.CloseCombat: return currentCloseCombatWeapon;
            case WeaponItemOnSale.WeaponRole.Basic: return currentBasicWeapon;
            case WeaponItemOnSale.WeaponRole.Secondary: return currentSecondaryWeapon;
            case WeaponItemOnSale.WeaponRole.Support: return currentSupportWeapon;
        }

        return null;
    }

    public List<WeaponAttackTriggerer> GetActiveAuxiliarWeapons()
    {
        List<WeaponAttackTriggerer> auxiliarWeapons;

        // Needs a resolved player; the empty list is stored so that later AddAuxiliarWeapon calls
        // fill the same list the caller holds.
        if (!currentAuxiliarWeapons.TryGetValue(player.scope, out auxiliarWeapons))
        {
            auxiliarWeapons = new List<WeaponAttackTriggerer>(5);
            currentAuxiliarWeapons.Add(player.scope, auxiliarWeapons);
        }

        return auxiliarWeapons;
    }

    protected void SetCloseCombatWeapon(WeaponAttackTriggerer value, PlayerActionManager.PlayerScope weaponScope)
    {
        // Without a player nothing is stored, even for a scope other than the player's own.
        if (value == null || player == null) {
            return;
        }

        var playerScope = player.scope;

        // Only the scope the player is in gets a new clone; the previously cached clone is
        // replaced in the cache but not destroyed here.
        if (playerScope == weaponScope)
        {
            actualCloseCombatWeapon = GetCloneWeaponTriggererForPlayer(value);
            player.AssignWeaponTriggerer(actualCloseCombatWeapon, WeaponItemOnSale.WeaponRole.CloseCombat);
        }

        // The original is recorded for its scope in every case, so the getters and SetupPlayer can
        // clone it when it is needed.
        if (currentCloseCombatWeapons.ContainsKey(weaponScope))
        {
            currentCloseCombatWeapons[weaponScope] = value;
        }
        else
        {
            currentCloseCombatWeapons.Add(weaponScope, value);
        }
    }

    protected void SetBasicWeapon(WeaponAttackTriggerer value, PlayerActionManager.PlayerScope weaponScope)
    {
        if (value == null || player == null)
        {
            return;
        }

        var playerScope = player.scope;

        if (playerScope == weaponScope)
        {
            actualBasicWeapon = GetCloneWeaponTriggererForPlayer(value);
            player.AssignWeaponTriggerer(actualBasicWeapon, WeaponItemOnSale.WeaponRole.Basic);
        }

        if (currentBasicWeapons.ContainsKey(weaponScope))
        {
            currentBasicWeapons[weaponScope] = value;
        }
        else
        {
            currentBasicWeapons.Add(weaponScope, value);
        }
    }

    protected void SetSecondaryWeapon(WeaponAttackTriggerer value, PlayerActionManager.PlayerScope weaponScope)
    {
        if (value == null || player == null)
        {
            return;
        }

        var playerScope = player.scope;

        if (playerScope == weaponScope)
        {
            actualSecondaryWeapon = GetCloneWeaponTriggererForPlayer(value);
            player.AssignWeaponTriggerer(actualSecondaryWeapon, WeaponItemOnSale.WeaponRole.Secondary);
        }

        // Replacing the secondary weapon destroys the previous original for that scope, whereas
        // the other roles keep their old originals.
        if (currentSecondaryWeapons.ContainsKey(weaponScope))
        {
            var oldWeapon = currentSecondaryWeapons[weaponScope];

            if (oldWeapon != null && oldWeapon != value)
            {
                Destroy(oldWeapon.gameObject);
            }
            
            currentSecondaryWeapons[weaponScope] = value;
        }
        else
        {
            currentSecondaryWeapons.Add(weaponScope, value);
        }
    }

    protected void SetSupportWeapon(WeaponAttackTriggerer value, PlayerActionManager.PlayerScope weaponScope)
    {
        if (value == null || player == null)
        {
            return;
        }

        var playerScope = player.scope;

        if (playerScope == weaponScope)
        {
            actualSupportWeapon = GetCloneWeaponTriggererForPlayer(value);
            player.AssignWeaponTriggerer(actualSupportWeapon, WeaponItemOnSale.WeaponRole.Support);
        }

        if (currentSupportWeapons.ContainsKey(weaponScope))
        {
            currentSupportWeapons[weaponScope] = value;
        }
        else
        {
            currentSupportWeapons.Add(weaponScope, value);
        }
    }

    protected void AddAuxiliarWeapon(WeaponAttackTriggerer value, PlayerActionManager.PlayerScope weaponScope)
    {
        if (value == null || player == null)
        {
            return;
        }

        var playerScope = player.scope;

        // Auxiliary weapons are not cloned: the stored original itself is assigned to the player.
        if (playerScope == weaponScope)
        {
            player.AssignWeaponTriggerer(value, WeaponItemOnSale.WeaponRole.Auxiliar);
        }

        List<WeaponAttackTriggerer> auxiliarWeapons;

        if (currentAuxiliarWeapons.TryGetValue(weaponScope, out auxiliarWeapons))
        {
            // Equipping the same auxiliary weapon twice does not add it again.
            if (!auxiliarWeapons.Contains(value))
            {
                auxiliarWeapons.Add(value);
                currentAuxiliarWeapons[weaponScope] = auxiliarWeapons;
            }
        }
        else
        {
            currentAuxiliarWeapons.Add(weaponScope, new List<WeaponAttackTriggerer>(1) { value });
        }
    }

    protected WeaponAttackTriggerer GetCloneWeaponTriggererForPlayer(WeaponAttackTriggerer triggerer)
    {
        if(triggerer == null)
        {
            return null;
        }

        // A failed copy returns null before any proxy is attached.
        WeaponAttackTriggerer newTriggerer = GARNOVO.GameObjectUtils.Instantiate<WeaponAttackTriggerer>(triggerer.gameObject, false, null);

        if (newTriggerer == null)
        {
            return null;
        }

        // Links the copy's weapon to the stored original's weapon through the added component.
        WeaponProxyDuplicator proxyDup = newTriggerer.gameObject.AddComponent<WeaponProxyDuplicator>();
        proxyDup.inventoryWeapon = triggerer.weapon;
        proxyDup.playerWeapon = newTriggerer.weapon;

        return newTriggerer;
    }

    /// <summary>
    /// Used to check if an item has been purchased.
    /// </summary>
    /// <param name="item"></param>
    /// <returns>True if the item has been purchased, false otherwise.</returns>
    public bool OwnsItem(ItemOnSale item)
    {
        // Only one-time purchases can be owned; repeatable items always return false.
        if (item == null || !item.oneTimePurchase)
        {
            return false;
        }

        return itemsPurchased.Contains(item);
    }

    /// <summary>
    /// Sets the current equipped weapons to the player.
    /// </summary>
    public void SetupPlayer()
    {
        if(player == null)
        {
            player = PlayerActionManager.GetPlayerForID(playerID);
        }

        if(player == null)
        {
            return;
        }

        // Reading the property already clones and caches the weapon when nothing is cached, so
        // this branch mostly triggers that clone.
        if(actualCloseCombatWeapon == null && currentCloseCombatWeapon != null)
        {
            actualCloseCombatWeapon = currentCloseCombatWeapon;
        }

        // Every role is assigned, and null is passed for any role with nothing equipped in the
        // player's scope.
        player.AssignWeaponTriggerer(actualCloseCombatWeapon, WeaponItemOnSale.WeaponRole.CloseCombat);

        if (actualBasicWeapon == null && currentBasicWeapon != null)
        {
            actualBasicWeapon = currentBasicWeapon;
        }

        player.AssignWeaponTriggerer(actualBasicWeapon, WeaponItemOnSale.WeaponRole.Basic);

        if (actualSecondaryWeapon == null && currentSecondaryWeapon != null)
        {
            actualSecondaryWeapon = currentSecondaryWeapon;
        }

        player.AssignWeaponTriggerer(actualSecondaryWeapon, WeaponItemOnSale.WeaponRole.Secondary);

        if (actualSupportWeapon == null && currentSupportWeapon != null)
        {
            actualSupportWeapon = currentSupportWeapon;
        }

        player.AssignWeaponTriggerer(actualSupportWeapon, WeaponItemOnSale.WeaponRole.Support);
    }

    /// <summary>
    /// Removes some money from this Character (if player is defined for this inventory).
    /// </summary>
    /// <param name="amount"></param>
    public void SpendMoney(int amount)
    {
        // Without a resolved player, the call does nothing.
        if (player == null)
        {
            return;
        }

        player.SpendMoney(amount);
    }

    /// <summary>
    /// Used to check if this character has enough money to spend something with the given value.
    /// </summary>
    /// <param name="amount"></param>
    /// <returns>True if this character has enough money to spend the given amount</returns>
    public bool HasEnoughMoneyFor(int amount)
    {
        if (player == null)
        {
            // With no resolved player, the answer is false.
            return false;
        }

        return player.HasEnoughMoneyFor(amount);
    }

    /// <summary>
    /// Defines an array of items to be default after this character spawns.
    /// </summary>
    /// <param name="items"></param>
    public void SetDefaultItems(ItemOnSale[] items)
    {
        if (player == null)
        {
            return;
        }

        // Each item is bought through its own PurchaseForPlayer, with true as the second argument;
        // with no player, nothing is bought.
        for (int i = 0; i < items.Length; i++)
        {
            items[i].PurchaseForPlayer(player, true);
        }
    }

    /// <summary>
    /// Defines a list of items to be default after this character spawns.
    /// </summary>
    /// <param name="items"></param>
    public void SetDefaultItemsFromList(List<ItemOnSale> items)
    {
        if (player == null)
        {
            return;
        }

        // Same as SetDefaultItems, but reads the items from a list.
        for (int i = 0; i < items.Count; i++)
        {
            items[i].PurchaseForPlayer(player, true);
        }
    }
}

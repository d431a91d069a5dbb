using System.Collections.Generic;

public class StoreInventory
{
    public int storeId;
    public int areaId;
    public int zipCode;

    public HashSet<ItemOnSale> allItemsSet
    {
        get { return mAllItemsSet; }
        protected set { mAllItemsSet = value; }
    }

    public ItemOnSale[] allItems
    {
        get { return mAllItems; }
        protected set { mAllItems = value; }
    }

    public ItemOnSale[] itemsAtTheStoreArray
    {
        get
        {
            // Copies into a new array on each call, so callers may change the result without
            // touching the store.
            ItemOnSale[] a = new ItemOnSale[itemsAtTheStore.Count];
            itemsAtTheStore.CopyTo(a);
            return a;
        }
    }

    protected HashSet<ItemOnSale> mAllItemsSet = new HashSet<ItemOnSale>();

    protected ItemOnSale[] mAllItems = new ItemOnSale[0];

    protected HashSet<ItemOnSale> itemsAtTheStore = new HashSet<ItemOnSale>();

    public bool IsItemInTheStore(ItemOnSale item)
    {
        if (item == null)
        {
            return false;
        }

        if (!allItemsSet.Contains(item))
        {
            return false;
        }

        // Common items count as present without being unlocked; the item must still be in the
        // known set.
        return item.isCommon || itemsAtTheStore.Contains(item);
    }

    public bool HasItem(ItemOnSale item, bool unlockedOnly)
    {
        if (item == null)
        {
            return false;
        }

        if (!unlockedOnly)
        {
            return allItemsSet.Contains(item);
        }
        else
        {
            // Unlike IsItemInTheStore, this ignores isCommon, so a common item that was never
            // unlocked returns false here.
            return allItemsSet.Contains(item) && itemsAtTheStore.Contains(item);
        }
    }

    public List<ItemOnSale> GetItemsWithScope(PlayerActionManager.PlayerScope scope)
    {
        // The capacity only sizes the initial buffer; the loop scans every known item, locked ones
        // included, so the result can be longer.
        List<ItemOnSale> result = new List<ItemOnSale>(itemsAtTheStore.Count);
        for (int i = 0; i < allItems.Length; i++)
        {
            ItemOnSale item = allItems[i];
            if (item.scope == scope)
            {
                result.Add(item);
            }
        }

        return result;
    }

    public List<ItemOnSale> GetItemsWithScope(PlayerActionManager.PlayerScope scope, ItemOnSale.Category category)
    {
        List<ItemOnSale> result = new List<ItemOnSale>(itemsAtTheStore.Count);
        for (int i = 0; i < allItems.Length; i++)
        {
            ItemOnSale item = allItems[i];
            if (item.scope == scope && item.category == category)
            {
                result.Add(item);
            }
        }

        return result;
    }

    public void AddItemsSet(IEnumerable<ItemOnSale> set)
    {
        if (set == null)
        {
            return;
        }

        // UnionWith skips duplicates; the array is rebuilt in the set's enumeration order, which
        // is not guaranteed to match insertion order.
        allItemsSet.UnionWith(set);
        allItems = new ItemOnSale[allItemsSet.Count];
        allItemsSet.CopyTo(allItems);
    }

    public void UnlockItem(ItemOnSale item)
    {
        if (item == null)
        {
            return;
        }

        // Unlocking an unknown item also adds it to the known set, so HasItem(item, true) holds
        // afterwards.
        if (!allItemsSet.Contains(item))
        {
            allItemsSet.Add(item);
            allItems = new ItemOnSale[allItemsSet.Count];
            allItemsSet.CopyTo(allItems);
        }

        if (!itemsAtTheStore.Contains(item))
        {
            itemsAtTheStore.Add(item);
        }
    }
}

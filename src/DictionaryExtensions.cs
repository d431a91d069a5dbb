using System.Collections.Generic;

public static class DictionaryExtensions
{
    /// <summary>
    /// The value for key, or the type's default when the key is missing.
    /// </summary>
    public static TValue Get<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key)
    {
        TValue value;
        dictionary.TryGetValue(key, out value);
        return value;
    }

    /// <summary>
    /// Sets the value for key, adding the key when missing.
    /// </summary>
    public static void AddOrReplace<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
    {
        dictionary[key] = value;
    }

    /// <summary>
    /// Adds amount to the value for key, a missing key counting as 0.
    /// </summary>
    public static void AddIntValue<TKey>(this Dictionary<TKey, int> dictionary, TKey key, int amount)
    {
        int value;
        dictionary.TryGetValue(key, out value);
        dictionary[key] = value + amount;
    }
}

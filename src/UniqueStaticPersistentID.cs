using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Persistent ids for static objects such as prefabs: the id comes from the object's name, so it
/// is the same in every run and can be saved.
/// </summary>
public static class UniqueStaticPersistentID
{
    private static readonly Dictionary<string, int> idsByName = new Dictionary<string, int>();
    private static readonly HashSet<int> usedIds = new HashSet<int>();

    /// <summary>
    /// A non-negative hash (FNV-1a) of the object's name. Objects of the same name share the id;
    /// when two names hash alike, the later one takes the next free id.
    /// </summary>
    public static int GetIDForObject(GameObject gameObject)
    {
        string key = gameObject.name;
        int id;
        if (idsByName.TryGetValue(key, out id))
        {
            return id;
        }

        uint hash = 2166136261;
        for (int i = 0; i < key.Length; i++)
        {
            hash = (hash ^ key[i]) * 16777619;
        }

        id = (int)(hash & 0x7FFFFFFF);
        while (!usedIds.Add(id))
        {
            id = (id + 1) & 0x7FFFFFFF;
        }
        idsByName[key] = id;
        return id;
    }
}

using System.Collections.Generic;

public static class ListExtensions
{
    /// <summary>
    /// Puts the elements in random order (Fisher-Yates, with Unity's Random so seeded runs repeat).
    /// </summary>
    public static void Shuffle<T>(this List<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            T swapped = list[i];
            list[i] = list[j];
            list[j] = swapped;
        }
    }
}

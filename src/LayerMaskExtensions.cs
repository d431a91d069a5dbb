using UnityEngine;

public static class LayerMaskExtensions
{
    /// <summary>
    /// True when the object's layer is in mask.
    /// </summary>
    public static bool ContainsObject(this LayerMask mask, GameObject gameObject)
    {
        return (mask.value & (1 << gameObject.layer)) != 0;
    }

    /// <summary>
    /// Index of the lowest set bit of mask, -1 when none is set.
    /// </summary>
    public static int GetIndexOfLowestTrueBit(int mask)
    {
        for (int i = 0; i < 32; i++)
        {
            if ((mask & (1 << i)) != 0)
            {
                return i;
            }
        }
        return -1;
    }
}

using UnityEngine;

public static class VectorExtensions
{
    /// <summary>
    /// Each component made non-negative.
    /// </summary>
    public static Vector3 Abs(this Vector3 v)
    {
        return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z));
    }

    /// <summary>
    /// A hash that is the same on every run for positions equal to the hundredth of a unit.
    /// </summary>
    public static int HashToInt(this Vector3 v)
    {
        unchecked
        {
            int hash = 17;
            hash = hash * 31 + Mathf.RoundToInt(v.x * 100f);
            hash = hash * 31 + Mathf.RoundToInt(v.y * 100f);
            hash = hash * 31 + Mathf.RoundToInt(v.z * 100f);
            return hash;
        }
    }

    /// <summary>
    /// Degrees from a to b in [-180, 180], signed around the z axis.
    /// </summary>
    public static float AngleSigned(this Vector3 a, Vector3 b)
    {
        return AngleDirection.AngleSigned(a, b, Vector3.forward);
    }
}

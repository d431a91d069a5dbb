/*
 * Helpers that compare two directions against a reference normal: one gives only the side, the
 * other the signed angle.
 */
using UnityEngine;

public class AngleDirection
{
    public static float AngleDir(Vector3 fwd, Vector3 targetDir, Vector3 up)
    {
        Vector3 perp = Vector3.Cross(fwd, targetDir);
        float dir = Vector3.Dot(perp, up);

        // The cross product's component along up tells which side of fwd targetDir lies on;
        // parallel vectors give 0.
        if (dir > 0f)
        {
            return 1f;
        }
        if (dir < 0f)
        {
            return -1f;
        }
        return 0f;
    }
    public static float AngleSigned(Vector3 v1, Vector3 v2, Vector3 n)
    {
        // Atan2 of the sine-like and cosine-like terms gives degrees from -180 to 180.
        return Mathf.Atan2(
            Vector3.Dot(n, Vector3.Cross(v1, v2)),
            Vector3.Dot(v1, v2)) * Mathf.Rad2Deg;
    }
}

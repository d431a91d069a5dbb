using UnityEngine;

namespace GARNOVO.Math
{
    /// <summary>
    /// Colour interpolation.
    /// </summary>
    public static class ColorMath
    {
        /// <summary>
        /// Blends each channel from a (t = 0) to b (t = 1).
        /// </summary>
        public static Color Lerp(Color a, Color b, float t)
        {
            return Color.Lerp(a, b, t);
        }
    }
}

/*
 * Holds fixed Vector2, Vector3 and opaque white Color values as static readonly fields, built once
 * by their initializers; being readonly, no field nor its x, y or z can be assigned.
 */
using UnityEngine;

namespace GARNOVO.Math
{
    /// <summary>
    /// Shared vector and colour values.
    /// </summary>
    public static class Constants
    {
        public static readonly Vector2 V2_ZERO = new Vector2(0f, 0f);
        public static readonly Vector2 V2_ONE = new Vector2(1f, 1f);
        public static readonly Vector2 V2_UP = new Vector2(0f, 1f);
        public static readonly Vector2 V2_RIGHT = new Vector2(1f, 0f);
        /// <summary>
        /// In 0..1 coordinates, x 0 and y 0.5 is the middle of the left edge; V2_CENTER_RIGHT
        /// mirrors it at x 1.
        /// </summary>
        public static readonly Vector2 V2_CENTER_LEFT = new Vector2(0f, 0.5f);
        public static readonly Vector2 V2_CENTER_RIGHT = new Vector2(1f, 0.5f);
        public static readonly Vector3 V3_ZERO = new Vector3(0f, 0f, 0f);
        public static readonly Vector3 V3_ONE = new Vector3(1f, 1f, 1f);
        public static readonly Vector3 V3_FORWARD = new Vector3(0f, 0f, 1f);
        public static readonly Vector3 V3_RIGHT = new Vector3(1f, 0f, 0f);
        public static readonly Color COLOR_WHITE = new Color(1f, 1f, 1f, 1f);
    }
}

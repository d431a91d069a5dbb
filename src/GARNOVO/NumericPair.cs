using UnityEngine;

namespace GARNOVO
{
    /// <summary>
    /// A float range; min may be greater than max for decreasing ranges.
    /// </summary>
    [System.Serializable]
    public class NumericPair
    {
        public float min;
        public float max;

        public NumericPair(float min, float max)
        {
            this.min = min;
            this.max = max;
        }

        /// <summary>
        /// A random value between min and max.
        /// </summary>
        public float random
        {
            get { return Random.Range(min, max); }
        }

        /// <summary>
        /// The value at t (clamped to 0..1) from min to max.
        /// </summary>
        public float Lerp(float t)
        {
            return Mathf.Lerp(min, max, t);
        }

        /// <summary>
        /// Where value lies from min (0) to max (1), clamped to 0..1.
        /// </summary>
        public float InverseLerp(float value)
        {
            return Mathf.InverseLerp(min, max, value);
        }

        /// <summary>
        /// True when value lies between min and max, both included, in either order.
        /// </summary>
        public bool IsValueInside(float value)
        {
            return value >= Mathf.Min(min, max) && value <= Mathf.Max(min, max);
        }

        /// <summary>
        /// Both ends scaled by factor.
        /// </summary>
        public static NumericPair operator *(NumericPair pair, float factor)
        {
            return new NumericPair(pair.min * factor, pair.max * factor);
        }

        /// <summary>
        /// The ends added one to one.
        /// </summary>
        public static NumericPair operator +(NumericPair a, NumericPair b)
        {
            return new NumericPair(a.min + b.min, a.max + b.max);
        }

        /// <summary>
        /// Both ends moved by offset.
        /// </summary>
        public static NumericPair operator +(NumericPair pair, float offset)
        {
            return new NumericPair(pair.min + offset, pair.max + offset);
        }
    }
}

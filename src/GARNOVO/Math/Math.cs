namespace GARNOVO.Math
{
    /// <summary>
    /// Small float helpers without range checks.
    /// </summary>
    public static class Math
    {
        /// <summary>
        /// Unclamped: t outside 0..1 extrapolates.
        /// </summary>
        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        /// <summary>
        /// Unclamped, rounded to the nearest int.
        /// </summary>
        public static int Lerp(int a, int b, float t)
        {
            return (int)System.Math.Round(a + (b - a) * t);
        }

        /// <summary>
        /// Floor of f; f must fit in an int.
        /// </summary>
        public static int FloorToIntNoCheck(float f)
        {
            int i = (int)f;
            return f < i ? i - 1 : i;
        }

        /// <summary>
        /// Floor of f for f above -32768, by shifting it positive before the cast.
        /// </summary>
        public static int FloorToIntNoCheckShort(float f)
        {
            return (int)(f + 32768f) - 32768;
        }

        /// <summary>
        /// Absolute value of f.
        /// </summary>
        public static float Abs(float f)
        {
            return f < 0f ? -f : f;
        }

        /// <summary>
        /// f limited to 0..1.
        /// </summary>
        public static float Clamp01(float f)
        {
            return f < 0f ? 0f : (f > 1f ? 1f : f);
        }

        /// <summary>
        /// Moves current toward target by at most maxDelta, without overshooting.
        /// </summary>
        public static float MoveTowards(float current, float target, float maxDelta)
        {
            if (Abs(target - current) <= maxDelta)
            {
                return target;
            }
            return current + (target > current ? maxDelta : -maxDelta);
        }
    }
}

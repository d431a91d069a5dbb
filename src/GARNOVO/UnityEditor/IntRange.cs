using UnityEngine;

namespace GARNOVO.UnityEditor
{
    /// <summary>
    /// An int range, both ends included.
    /// </summary>
    [System.Serializable]
    public class IntRange
    {
        public int min;
        public int max;
    }

    /// <summary>
    /// Marks an IntRange field with the limits its ends may take.
    /// </summary>
    public class IntRangeAttribute : PropertyAttribute
    {
        public readonly int min;
        public readonly int max;

        public IntRangeAttribute(int min, int max)
        {
            this.min = min;
            this.max = max;
        }
    }
}

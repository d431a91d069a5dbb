// Stand-in for the Unity engine (UnityEngine.LayerMask): a 32-bit layer mask over a layer-name table the host fills.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Wraps an int mask; NameToLayer searches a 32-name table SetLayerName overwrites, returning
    /// -1 when nothing matches.
    /// </summary>
    [Serializable]
    public struct LayerMask
    {
        private static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI",
            "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };

        [SerializeField]
        private int m_Mask;

        public int value
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static void SetLayerName(int layer, string name) => names[layer] = name ?? "";

        public static int NameToLayer(string layerName)
        {
            if (!string.IsNullOrEmpty(layerName))
            {
                for (int i = 0; i < 32; i++)
                {
                    if (names[i] == layerName) return i;
                }
            }
            return -1;
        }
    }
}

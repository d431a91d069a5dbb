// Stand-in for the Beautify image effect (BeautifyEffect.Beautify): keeps the vignette settings; renders nothing.
using UnityEngine;

namespace BeautifyEffect
{
    public class Beautify : MonoBehaviour
    {
        public bool vignetting;
        public Color vignettingColor;
    }
}

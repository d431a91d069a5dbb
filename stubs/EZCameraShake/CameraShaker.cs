// Stand-in for EZ Camera Shake (EZCameraShake.CameraShaker): only held as a field by the game; it moves nothing.
using UnityEngine;

namespace EZCameraShake
{
    public class CameraShaker : MonoBehaviour
    {
    }
}

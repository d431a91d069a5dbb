/*
 * Copies originalCamera's orthographic size to targetCamera each frame, after Update changes.
 */
using UnityEngine;

public class CloneOrtographicCamera : MonoBehaviour
{
    public Camera originalCamera;
    public Camera targetCamera;

    private void LateUpdate()
    {
        targetCamera.orthographicSize = originalCamera.orthographicSize;
    }
}

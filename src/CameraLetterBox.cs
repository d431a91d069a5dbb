/*
 * Sets the viewport once at Start to keep desiredProportions, centered vertically; a 4:3 screen
 * with 16:9 gets height 0.75 at y 0.125.
 */
using UnityEngine;

[RequireComponent (typeof (Camera))]
public class CameraLetterBox : MonoBehaviour
{
    public Vector2 desiredProportions = new Vector2(16f, 9f);

    protected float desiredAspectRatio = 0f;

    void Start()
    {
        desiredAspectRatio = desiredProportions.x / desiredProportions.y;
        
        float screenRatio = ((float)Screen.width) / Screen.height;
        float scaleHeight = screenRatio / desiredAspectRatio;

        GetComponent<Camera>().rect = new Rect(0f, (1f - scaleHeight) / 2.0f, 1f, scaleHeight);
    }
}

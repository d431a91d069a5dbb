/*
 * Sets the render texture's width to match the screen aspect at its current height, so 540 high on
 * 1920×1080 gives 960. The camera stays off until the first LateUpdate, which targets the camera
 * at the texture and removes this component.
 */
using UnityEngine;

public class RenderTextureAspectRatio : MonoBehaviour
{
    public RenderTexture renderTexture;
    public Camera camera;

    private void Awake()
    {
        if(renderTexture == null)
        {
            return;
        }

        renderTexture.width = renderTexture.height * Screen.width / Screen.height;

        if (camera == null)
        {
            return;
        }

        camera.enabled = false;
    }

    private void LateUpdate()
    {
        Destroy(this);
        if(camera == null)
        {
            return;
        }

        camera.enabled = true;
        camera.targetTexture = renderTexture;
    }
}

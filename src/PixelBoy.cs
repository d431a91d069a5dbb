/*
 * Pixelates the camera image. Each frame is blitted into a temporary w×h buffer with point
 * filtering, then back to the destination. Update recomputes h from w and the main camera's
 * aspect, so on a 1920×1080 camera a w of 720 gives h 405.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("Image Effects/PixelBoy")]
public class PixelBoy : MonoBehaviour
{
    public int w = 720;
    int h = 1280;

    void Awake()
    {
        Update();
    }

    protected void Start()
    {
        if (!SystemInfo.supportsImageEffects)
        {
            enabled = false;
            return;
        }
    }

    void Update()
    {
        float aRatio = (float)Camera.main.pixelHeight / Camera.main.pixelWidth;
        h = Mathf.RoundToInt(w * aRatio);
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        source.filterMode = FilterMode.Point;

        RenderTexture buffer = RenderTexture.GetTemporary(w, h, -1);
        buffer.filterMode = FilterMode.Point;

        Graphics.Blit(source, buffer);
        Graphics.Blit(buffer, destination);

        RenderTexture.ReleaseTemporary(buffer);
    }
}

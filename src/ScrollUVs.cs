/*
 * Scrolls a UITexture's UV rectangle horizontally, either smoothly every frame or in fixed jumps.
 * It uses unscaled time, so it keeps moving while the time scale is zero.
 */
using UnityEngine;

public class ScrollUVs : MonoBehaviour
{
    public float scrollSpeed = 1f;
    public UITexture texture;

    [Tooltip("Update discrete or continuously?")]
    [SerializeField]
    protected bool updateDiscrete = false;
    [SerializeField]
    protected float secondsBetweenUpdates = 0.2f;
    protected float nextUpdateTime;

    void Start()
    {
        // The first discrete jump happens one interval after Start.
        nextUpdateTime = Time.unscaledTime + secondsBetweenUpdates;
    }

    void Update()
    {
        if (texture == null)
        {
            return;
        }

        Rect uvRect = texture.uvRect;
        if (updateDiscrete)
        {
            if (nextUpdateTime < Time.unscaledTime)
            {
                // Each jump covers one interval's worth of scrolling: 0.2 seconds at speed 1 moves
                // x by 0.2.
                uvRect.x += secondsBetweenUpdates * scrollSpeed;
                nextUpdateTime = Time.unscaledTime + secondsBetweenUpdates;
            }
            else
            {
                return;
            }
        }
        else
        {
            uvRect.x += Time.unscaledDeltaTime * scrollSpeed;
        }
        // The offset is reset to 0 once it reaches +1 or -1, which keeps x within that range.
        if (uvRect.x <= -1f || uvRect.x >= 1f)
        {
            uvRect.x = 0f;
        }
        texture.uvRect = uvRect;
    }
}

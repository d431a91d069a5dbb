// Stand-in for NGUI (UIPanel): a clip rectangle that answers visibility tests; draws nothing.
using UnityEngine;

public class UIPanel : UIRect
{
    /// <summary>Clip rectangle in local space as (centre x, centre y, width, height); no clipping when the size is zero.</summary>
    public Vector4 baseClipRegion;
    public Vector2 clipOffset;

    bool hasClipping
    {
        get { return baseClipRegion.z > 0f && baseClipRegion.w > 0f; }
    }

    /// <summary>The clip rectangle moved by clipOffset, or the screen's size when the panel does not clip.</summary>
    public Vector4 finalClipRegion
    {
        get
        {
            Vector4 r = hasClipping ? baseClipRegion : new Vector4(0f, 0f, Screen.width, Screen.height);
            return new Vector4(r.x + clipOffset.x, r.y + clipOffset.y, r.z, r.w);
        }
    }

    public override Vector3[] worldCorners
    {
        get
        {
            Vector4 r = finalClipRegion;
            float x0 = r.x - 0.5f * r.z, x1 = r.x + 0.5f * r.z;
            float y0 = r.y - 0.5f * r.w, y1 = r.y + 0.5f * r.w;
            return new Vector3[]
            {
                transform.TransformPoint(new Vector3(x0, y0)),
                transform.TransformPoint(new Vector3(x0, y1)),
                transform.TransformPoint(new Vector3(x1, y1)),
                transform.TransformPoint(new Vector3(x1, y0)),
            };
        }
    }

    public bool IsVisible(Vector3 worldPos)
    {
        if (!hasClipping)
            return true;
        Vector3 p = transform.InverseTransformPoint(worldPos);
        Vector4 r = finalClipRegion;
        return Mathf.Abs(p.x - r.x) <= 0.5f * r.z && Mathf.Abs(p.y - r.y) <= 0.5f * r.w;
    }
}

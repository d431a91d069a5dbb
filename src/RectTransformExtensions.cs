using UnityEngine;

public static class RectTransformExtensions
{
    /// <summary>
    /// Width and height of the rectangle.
    /// </summary>
    public static Vector2 GetSize(this RectTransform rectTransform)
    {
        return rectTransform.rect.size;
    }

    /// <summary>
    /// Resizes the rectangle, keeping its anchors.
    /// </summary>
    public static void SetSize(this RectTransform rectTransform, Vector2 size)
    {
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size.x);
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size.y);
    }
}

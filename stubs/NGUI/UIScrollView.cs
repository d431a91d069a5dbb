// Stand-in for NGUI (UIScrollView): moves its content under the panel's clip rectangle and keeps its scroll bars' values.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    public enum Movement
    {
        Horizontal,
        Vertical,
        Unrestricted,
    }

    public Movement movement = Movement.Horizontal;
    public UIProgressBar horizontalScrollBar;
    public UIProgressBar verticalScrollBar;

    protected UIPanel mPanel;

    public UIPanel panel
    {
        get
        {
            if (mPanel == null)
                mPanel = GetComponent<UIPanel>();
            return mPanel;
        }
    }

    public bool canMoveHorizontally
    {
        get { return movement != Movement.Vertical; }
    }

    public bool canMoveVertically
    {
        get { return movement != Movement.Horizontal; }
    }

    /// <summary>Moves the content by a local offset; the clip rectangle stays where it is in the world.</summary>
    public void MoveRelative(Vector3 relative)
    {
        transform.localPosition += relative;
        if (panel != null)
            panel.clipOffset -= new Vector2(relative.x, relative.y);
        UpdateScrollbars();
    }

    /// <summary>Moves the content by a world-space offset.</summary>
    public void MoveAbsolute(Vector3 absolute)
    {
        MoveRelative(transform.InverseTransformPoint(absolute) - transform.InverseTransformPoint(Vector3.zero));
    }

    /// <summary>Scrolls back so the content's top-left corner meets the clip rectangle's.</summary>
    public void ResetPosition()
    {
        Bounds b;
        if (panel == null || !ContentBounds(out b))
            return;

        Vector4 clip = panel.finalClipRegion;
        Vector3 move = Vector3.zero;
        if (canMoveHorizontally)
            move.x = (clip.x - 0.5f * clip.z) - b.min.x;
        if (canMoveVertically)
            move.y = (clip.y + 0.5f * clip.w) - b.max.y;
        MoveRelative(move);
    }

    /// <summary>Sets each scroll bar to how far the view has travelled over the content (0 at the left or top, 1 at the right or bottom).</summary>
    protected void UpdateScrollbars()
    {
        Bounds b;
        if (panel == null || !ContentBounds(out b))
            return;

        Vector4 clip = panel.finalClipRegion;
        if (horizontalScrollBar != null)
            horizontalScrollBar.value = Travel((clip.x - 0.5f * clip.z) - b.min.x, b.size.x - clip.z);
        if (verticalScrollBar != null)
            verticalScrollBar.value = Travel(b.max.y - (clip.y + 0.5f * clip.w), b.size.y - clip.w);
    }

    static float Travel(float moved, float range)
    {
        return range > 0f ? Mathf.Clamp01(moved / range) : 0f;
    }

    bool ContentBounds(out Bounds bounds)
    {
        bounds = new Bounds();
        UIWidget[] widgets = GetComponentsInChildren<UIWidget>();
        for (int i = 0; i < widgets.Length; i++)
        {
            Bounds b = widgets[i].CalculateBounds(transform);
            if (i == 0)
                bounds = b;
            else
                bounds.Encapsulate(b);
        }
        return widgets.Length > 0;
    }

    protected void Start()
    {
        UpdateScrollbars();
    }
}

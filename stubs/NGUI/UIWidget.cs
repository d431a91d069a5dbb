// Stand-in for NGUI (UIWidget): a centred rectangle with size, colour and anchors; fills geometry lists but draws nothing.
using System.Collections.Generic;
using UnityEngine;

public class UIWidget : UIRect
{
    public delegate void OnPostFillCallback(UIWidget widget, int bufferOffset, List<Vector3> verts, List<Vector2> uvs, List<Color> cols);

    [SerializeField] protected Color mColor = Color.white;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;

    public OnPostFillCallback onPostFill;

    protected bool mChanged = true;

    public Color color
    {
        get { return mColor; }
        set { mColor = value; MarkAsChanged(); }
    }

    public int width
    {
        get { return mWidth; }
        // The value is stored as given in this stub, while NGUI clamps it to the widget's minimum
        // width and skips unchanged values.
        set { mWidth = value; MarkAsChanged(); }
    }

    public int height
    {
        get { return mHeight; }
        set { mHeight = value; MarkAsChanged(); }
    }

    public Vector2 localSize
    {
        get { return new Vector2(mWidth, mHeight); }
    }

    public bool isVisible
    {
        // Only this widget's own alpha is checked, unlike NGUI, whose isVisible uses the final
        // alpha inherited from parent widgets and panels and also reflects panel clipping.
        get { return enabled && gameObject.activeInHierarchy && mColor.a > 0.001f; }
    }

    /// <summary>Rectangle in local space as (left, bottom, right, top).</summary>
    public Vector4 drawingDimensions
    {
        // The rectangle is always centred on the transform because this stub has no pivot, whereas
        // NGUI offsets it by the widget's pivot.
        get { return new Vector4(-0.5f * mWidth, -0.5f * mHeight, 0.5f * mWidth, 0.5f * mHeight); }
    }

    protected Color drawingColor
    {
        get { return mColor; }
    }

    public Vector3 worldCenter
    {
        get { return transform.position; }
    }

    public override Vector3[] worldCorners
    {
        get
        {
            Vector4 d = drawingDimensions;
            return new Vector3[]
            {
                transform.TransformPoint(new Vector3(d.x, d.y)),
                transform.TransformPoint(new Vector3(d.x, d.w)),
                transform.TransformPoint(new Vector3(d.z, d.w)),
                transform.TransformPoint(new Vector3(d.z, d.y)),
            };
        }
    }

    public void MarkAsChanged()
    {
        mChanged = true;
    }

    public Bounds CalculateBounds()
    {
        return CalculateBounds(null);
    }

    /// <summary>Bounds of the rectangle in the space of relativeParent (the widget's own space when null).</summary>
    public Bounds CalculateBounds(Transform relativeParent)
    {
        Vector4 d = drawingDimensions;
        if (relativeParent == null)
            return new Bounds(new Vector3((d.x + d.z) * 0.5f, (d.y + d.w) * 0.5f), new Vector3(d.z - d.x, d.w - d.y));

        Vector3[] corners = worldCorners;
        Bounds b = new Bounds(relativeParent.InverseTransformPoint(corners[0]), Vector3.zero);
        for (int i = 1; i < 4; i++)
            b.Encapsulate(relativeParent.InverseTransformPoint(corners[i]));
        return b;
    }

    public virtual void MakePixelPerfect() { }

    public virtual void OnFill(List<Vector3> verts, List<Vector2> uvs, List<Color> cols) { }

    protected override void OnAnchor()
    {
        Transform parent = transform.parent;
        Vector3 pos = transform.localPosition;
        float left = AnchorEdge(leftAnchor, parent, true, pos.x - 0.5f * mWidth);
        float right = AnchorEdge(rightAnchor, parent, true, pos.x + 0.5f * mWidth);
        float bottom = AnchorEdge(bottomAnchor, parent, false, pos.y - 0.5f * mHeight);
        float top = AnchorEdge(topAnchor, parent, false, pos.y + 0.5f * mHeight);
        transform.localPosition = new Vector3((left + right) * 0.5f, (bottom + top) * 0.5f, pos.z);
        width = Mathf.RoundToInt(right - left);
        height = Mathf.RoundToInt(top - bottom);
    }

    static float AnchorEdge(AnchorPoint anchor, Transform parent, bool horizontal, float current)
    {
        if (anchor.target == null)
            return current;

        Vector3 min, max;
        UIRect rect = anchor.target.GetComponent<UIRect>();
        if (rect != null)
        {
            Vector3[] corners = rect.worldCorners;
            min = corners[0];
            max = corners[2];
        }
        else
        {
            min = max = anchor.target.position;
        }
        if (parent != null)
        {
            min = parent.InverseTransformPoint(min);
            max = parent.InverseTransformPoint(max);
        }
        return horizontal ? Mathf.Lerp(min.x, max.x, anchor.relative) + anchor.absolute
            : Mathf.Lerp(min.y, max.y, anchor.relative) + anchor.absolute;
    }

    /// <summary>Rebuilds the geometry once after a change, as a panel would before drawing.</summary>
    protected void LateUpdate()
    {
        if (!mChanged)
            return;
        mChanged = false;
        OnFill(new List<Vector3>(), new List<Vector2>(), new List<Color>());
    }
}

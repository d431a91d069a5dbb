/*
 * Draws a sprite whose border-free inner region is repeated as tiles across the widget rectangle,
 * emitting only as many tiles as value says. Tiles fill in rows (or columns when tileVertical),
 * starting from the top or bottom edge, and tiles crossing the rectangle's edge are clipped with
 * matching UVs. After each fill, the cell of the last tile drawn gives a world-space tip position.
 * updateTipEvent fires when that position moves noticeably.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;

[ExecuteInEditMode]
public class UIPartiallyTiledSprite : UISprite {

    /// <summary>
    /// Serialized but hidden, so it is edited through the value property, which marks the widget
    /// for a rebuild.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    protected int mValue;

    /// Determines the filled count of tiles.
    public int value {

        get { return mValue; }
        // Assigning the current count does not trigger a rebuild.
        set {

            if (mValue == value)
                return;

            mValue = value;
            MarkAsChanged();
        }
    }

    [SerializeField]
    protected bool tileVertical;

    [SerializeField]
    protected bool startAtTop = true;

    [Tooltip("Notifies about any changes in the tip (not the count value) position")]
    [SerializeField]
    protected UnityEvent updateTipEvent;

    protected Vector3 mTipPosition;

    /// Gets the tip position.
    public Vector3 tipPosition { get { return mTipPosition; } }

    /// <summary>
    /// Resolves the atlas sprite lazily and converts its rectangles from pixels to UVs. Only the
    /// inner rectangle decides the tile image.
    /// </summary>
    public override void OnFill(List<Vector3> verts, List<Vector2> uvs, List<Color> cols) {

        var mainTexture = this.mainTexture;
        if (mainTexture == null)
            return;

        if (mSprite == null)
            mSprite = atlas.GetSprite(spriteName);

        if (mSprite == null)
            return;

        var outer = new Rect(mSprite.x, mSprite.y, mSprite.width, mSprite.height);
        var inner = new Rect(mSprite.x + mSprite.borderLeft,
                             mSprite.y + mSprite.borderTop,
                             mSprite.width - mSprite.borderLeft - mSprite.borderRight,
                             mSprite.height - mSprite.borderBottom - mSprite.borderTop);

        outer = NGUIMath.ConvertToTexCoords(outer, mainTexture.width, mainTexture.height);
        inner = NGUIMath.ConvertToTexCoords(inner, mainTexture.width, mainTexture.height);

        // The vertex count before filling is passed to onPostFill as the index of the first added
        // vertex.
        int offset = verts.Count;
        TiledFill(verts, uvs, cols, outer, inner);

        if (onPostFill != null) {
            onPostFill(this, offset, verts, uvs, cols);
        }
    }

    void TiledFill(List<Vector3> verts, List<Vector2> uvs, List<Color> cols, Rect outer, Rect inner) {

        var br = inner;
        var tex = mainTexture;
        if (tex == null)
            return;

        // The tile size is the inner region in texture pixels times pixelSize. For example, an
        // inner width of 0.25 UV on a 128-pixel texture gives 32. Tiles smaller than 2 on either
        // axis draw nothing.
        var size = new Vector2(br.width * tex.width, br.height * tex.height);
        size *= pixelSize;

        if (tex == null || size.x < 2f || size.y < 2f)
            return;

        var c = NGUITools.GammaToLinearSpace(drawingColor);
        var v = drawingDimensions;
        Vector4 u;

        // u holds left, bottom, right and top UVs. Flipping swaps each pair, so tiles mirror
        // without changing vertex order.
        if (mFlip == Flip.Horizontally || mFlip == Flip.Both) {

            u.x = br.xMax;
            u.z = br.xMin;
        }
        else {

            u.x = br.xMin;
            u.z = br.xMax;
        }

        if (mFlip == Flip.Vertically || mFlip == Flip.Both) {

            u.y = br.yMax;
            u.w = br.yMin;
        }
        else {

            u.y = br.yMin;
            u.w = br.yMax;
        }

        if (!tileVertical)
            TiledFillHorizontal(verts, uvs, cols, c, size, v, u);
        else
            TiledFillVertical(verts, uvs, cols, c, size, v, u);
    }

    protected void TiledFillHorizontal(List<Vector3> verts, List<Vector2> uvs, List<Color> cols,
        Color c, Vector2 size, Vector4 v, Vector4 u) {

        var u0 = u.x;
        var v0 = u.y;
        // The first row sits against the top edge (v.w) or the bottom edge (v.y). Rows continue
        // while tiles remain and the row still overlaps the rectangle.
        var y0 = startAtTop ? v.w - size.y : v.y;
        var x0 = v.x;
        int i = 0;
        while (i < value && (startAtTop ? y0 + size.y > v.y : y0 < v.w)) {

            x0 = v.x;
            var y1 = y0 + size.y;
            var v1 = u.w;
            var yb = y0;
            var vb = v0;

            if (startAtTop) {

                // The last downward row may cross the bottom edge. With 8 of 32 units inside, vb
                // takes 0.25 of the way from the top UV, so only the visible part of the image is
                // shown.
                if (y0 < v.y) {

                    vb = Mathf.Lerp(u.w, u.y, (y1 - v.y) / size.y);
                    yb = v.y;
                }
            }
            else {

                if (y1 > v.w) {

                    v1 = Mathf.Lerp(u.y, u.w, (v.w - y0) / size.y);
                    y1 = v.w;
                }
            }

            while (x0 < v.z && i < value) {

                var x1 = x0 + size.x;
                var u1 = u.z;

                // A rectangle 100 wide with 32-unit tiles places tiles at 0, 32, 64 and 96. The
                // last one is cut at 100, and its u1 is 4/32 of the way across the UV range.
                if (x1 > v.z) {

                    u1 = Mathf.Lerp(u.x, u.z, (v.z - x0) / size.x);
                    x1 = v.z;
                }

                AddTile(verts, uvs, cols, x0, yb, x1, y1, u0, vb, u1, v1, c);
                x0 += size.x;
                ++i;
            }


            y0 += startAtTop ? -size.y : size.y;
        }

        // Both loops leave x0 and y0 one step past the last tile, so stepping back gives that
        // tile's full-size cell corner.
        UpdateTip(x0 - size.x, y0 - (startAtTop ? -size.y : size.y), size);
    }

    /// <summary>
    /// Fills column by column from the left, each column restarting at the same starting row. The
    /// same edge clipping and tip logic are used as for rows.
    /// </summary>
    protected void TiledFillVertical(List<Vector3> verts, List<Vector2> uvs, List<Color> cols,
        Color c, Vector2 size, Vector4 v, Vector4 u) {

        var u0 = u.x;
        var v0 = u.y;

        var y0 = startAtTop ? v.w - size.y : v.y;
        var y00 = y0;
        var x0 = v.x;

        int i = 0;
        while (i < value && x0 < v.z) {

            y0 = y00;

            var x1 = x0 + size.x;
            var u1 = u.z;

            if (x1 > v.z) {

                u1 = Mathf.Lerp(u.x, u.z, (v.z - x0) / size.x);
                x1 = v.z;
            }

            while (i < value && (startAtTop ? y0 + size.y > v.y : y0 < v.w)) {

                var y1 = y0 + size.y;
                var v1 = u.w;
                var yb = y0;
                var vb = v0;

                if (startAtTop) {
                    if (y0 < v.y) {

                        vb = Mathf.Lerp(u.w, u.y, (y1 - v.y) / size.y);
                        yb = v.y;
                    }
                }
                else {
                    if (y1 > v.w) {

                        v1 = Mathf.Lerp(u.y, u.w, (v.w - y0) / size.y);
                        y1 = v.w;
                    }
                }

                AddTile(verts, uvs, cols, x0, yb, x1, y1, u0, vb, u1, v1, c);
                y0 += startAtTop ? -size.y : size.y;
                ++i;
            }

            x0 += size.x;
        }

        UpdateTip(x0 - size.x, y0 - (startAtTop ? -size.y : size.y), size);
    }

    /// <summary>
    /// Takes the centre of the tile cell in local space and converts it to world space with
    /// TransformPoint.
    /// </summary>
    protected void UpdateTip(float x0, float y0, Vector2 size) {

        var tipPosition = transform.position;
        tipPosition.x = x0 + size.x * 0.5f;
        tipPosition.y = y0 + size.y * 0.5f;
        tipPosition = transform.TransformPoint(tipPosition);

        // A squared distance of 0.001, about 0.03 units, is needed before the stored tip changes
        // and listeners are told.
        if (((Vector3.SqrMagnitude(tipPosition - mTipPosition))) > 0.001f) {

            mTipPosition = tipPosition;
            updateTipEvent.Invoke();
        }
    }

    /// <summary>
    /// Adds one quad as four vertices (bottom-left, top-left, top-right, bottom-right), with UVs in
    /// the same order and one colour for all four.
    /// </summary>
    private void AddTile(List<Vector3> verts, List<Vector2> uvs, List<Color> cols, float x0, float y0,
        float x1, float y1, float u0, float v0, float u1, float v1, Color c) {

        verts.Add(new Vector3(x0, y0));
        verts.Add(new Vector3(x0, y1));
        verts.Add(new Vector3(x1, y1));
        verts.Add(new Vector3(x1, y0));
        uvs.Add(new Vector2(u0, v0));
        uvs.Add(new Vector2(u0, v1));
        uvs.Add(new Vector2(u1, v1));
        uvs.Add(new Vector2(u1, v0));
        cols.Add(c);
        cols.Add(c);
        cols.Add(c);
        cols.Add(c);
    }
}

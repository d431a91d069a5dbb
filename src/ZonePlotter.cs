using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

/// <summary>
/// Outlines a rectangular zone of the level (a safe area, an exit) with a vector line.
/// </summary>
public class ZonePlotter : MonoBehaviour
{
    /// <summary>
    /// Holds the line; a line is made for it when it has none. ZonePlotterLineOffsetAnimator
    /// scrolls its texture.
    /// </summary>
    public VectorObject2D vectorObject;

    public Texture2D lineTexture;
    public float lineWidth = 4f;

    protected VectorLine line;

    private void Awake()
    {
        if (vectorObject == null)
        {
            vectorObject = GetComponentInChildren<VectorObject2D>();
        }
    }

    /// <summary>
    /// Outlines the zone on the XY plane, closing the rectangle back at its first corner.
    /// </summary>
    public void ShowZone(Bounds zone)
    {
        VectorLine zoneLine = GetLine();
        Vector3 min = zone.min;
        Vector3 max = zone.max;
        List<Vector3> points = zoneLine.points3;
        points.Clear();
        points.Add(new Vector3(min.x, min.y, zone.center.z));
        points.Add(new Vector3(max.x, min.y, zone.center.z));
        points.Add(new Vector3(max.x, max.y, zone.center.z));
        points.Add(new Vector3(min.x, max.y, zone.center.z));
        points.Add(new Vector3(min.x, min.y, zone.center.z));
        zoneLine.active = true;
        zoneLine.Draw();
    }

    /// <summary>
    /// Hides the outline; the last zone is kept until the next ShowZone.
    /// </summary>
    public void Hide()
    {
        GetLine().active = false;
    }

    /// <summary>
    /// The world-space line kept in vectorObject, made once when there is none.
    /// </summary>
    protected VectorLine GetLine()
    {
        if (vectorObject != null && vectorObject.vectorLine != null)
        {
            line = vectorObject.vectorLine;
        }

        if (line == null)
        {
            line = new VectorLine(name, new List<Vector3>(5), lineTexture, lineWidth, LineType.Continuous, Joins.Weld);
            if (vectorObject != null)
            {
                vectorObject.vectorLine = line;
            }
        }

        if (line.points3 == null)
        {
            line.points3 = new List<Vector3>(5);
        }
        return line;
    }
}

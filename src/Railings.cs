/*
 * Draws a textured rail through a list of points with Vectrosity and places optional cap
 * transforms at its two ends. Points are kept in local space in trailPoints, or passed in world
 * space to UpdateWorldPoints. Either way they become worldTrailPoints, the raw world positions,
 * and vectorPoints, the positions the line draws, shifted by zOffset. UpdateVectorLine then sizes
 * and draws the line and places the caps from worldTrailPoints. Awake registers the cap textures
 * and Start builds and draws the line. After points move, UpdatePoints or UpdateWorldPoints must
 * run before UpdateVectorLine.
 */
using UnityEngine;
using System.Collections.Generic;
using Vectrosity;

/// <summary>
/// Class that handles the line with end caps to make railings
/// Useful to create paths between platforms that allow to set start and end texture of the line
/// <para>Needs the Vectrosity plugin</para>
/// </summary>
public class Railings : MonoBehaviour
{
    /// <summary>
    /// Its texture is the line body and also sets the line width and texture scale.
    /// </summary>
    public Sprite railSprite;
    /// <summary>
    /// Passed with the body texture when the named end cap is registered in Awake.
    /// </summary>
    public Texture2D railTextureStart, railTextureEnd;

    /// <summary>
    /// Positioned and turned by UpdateEndCap, and hidden while closeLoop is set.
    /// </summary>
    public Transform startCap, endCap;

    /// <summary>
    /// Added along world forward to vectorPoints only, so worldTrailPoints and the caps stay
    /// unshifted.
    /// </summary>
    [Tooltip("Displaces the graphical offset using this value")]
    [SerializeField]
    protected float zOffset;

    /// <summary>
    /// Line used as reference to draw the pointy line with physics
    /// </summary>
    [HideInInspector]
    public VectorLine vectorLine;

    /// <summary>
    /// Should close the loop and make it continuous?
    /// </summary>
    [Tooltip("Should close the loop and make it continuous?")]
    public bool closeLoop;

    /// <summary>
    /// Trail positions in local space. Must be 2 at least
    /// </summary>
    [Tooltip("Trail positions in local space. Must be 2 at least")]
    public List<Vector3> trailPoints = new List<Vector3>(2);

    /// <summary>
    /// Trail positions in world space used to make the used trail
    /// </summary>
    protected Vector3[] mWorldTrailPoints = new Vector3[2];

    /// <summary>
    /// Trail points in world space. This is filled the data and has more lenght the vector line lenght to avoid problems
    /// </summary>
    [HideInInspector]
    public List<Vector3> vectorPoints = new List<Vector3>();

    /// <summary>
    /// Name of the caps used for the line
    /// </summary>
    [Tooltip("Name of the caps used for the line")]
    [SerializeField]
    protected string nameCap = string.Empty;

    /// <summary>
    /// Static, so a cap name is registered with Vectrosity once for all instances until ResetLines
    /// clears it.
    /// </summary>
    protected static HashSet<string> capsInitialized = new HashSet<string>();

    public Vector3[] worldTrailPoints
    {
        get
        {
            return mWorldTrailPoints;
        }
        protected set
        {
            mWorldTrailPoints = value;
        }
    }

    /// <summary>
    /// Init caps
    /// </summary>
    void Awake()
    {
        if (!string.IsNullOrEmpty(nameCap) && !capsInitialized.Contains(nameCap))
        {
            VectorLine.SetEndCap(nameCap, EndCap.Both, new Texture2D[] { railSprite.texture, railTextureStart, railTextureEnd });
            capsInitialized.Add(nameCap);
        }

        // Sizes the world array before Start calls UpdatePoints, which resizes it again on a count
        // mismatch.
        worldTrailPoints = new Vector3[trailPoints.Count];
    }

    /// <summary>
    /// Init the vector line into a public variable
    /// </summary>
    void Start()
    {
        UpdatePoints();
        this.vectorLine = null;
        if (vectorLine == null && railSprite != null)
        {
            // Built with the texture width as its width, which UpdateVectorLine replaces with a
            // screen-based width straight away.
            vectorLine = new VectorLine(name, vectorPoints, railSprite.texture, railSprite.texture.width, LineType.Continuous, Joins.Fill);
            vectorLine.layer = gameObject.layer;
            vectorLine.textureScale = railSprite.texture.width / (float)railSprite.texture.height;

            if (!string.IsNullOrEmpty(nameCap))
            {
                vectorLine.endCap = nameCap;
            }
        }

        UpdateVectorLine();
    }

    public void UpdatePoints()
    {
        if (trailPoints.Count == 0)
        {
            trailPoints = new List<Vector3>(2);
        }

        if (worldTrailPoints.Length != trailPoints.Count)
        {
            worldTrailPoints = new Vector3[trailPoints.Count];
        }

        Vector3 zOffsetVector = Vector3.forward * zOffset;

        // Entries of vectorPoints are overwritten in place and only appended past the current
        // count.
        for (int i = 0; i < trailPoints.Count; i++)
        {
            Vector3 trailPoint = transform.TransformPoint(trailPoints[i]);
            worldTrailPoints[i] = trailPoint;
            if (vectorPoints.Count < i + 1)
            {
                vectorPoints.Add(trailPoint + zOffsetVector);
            }
            else
            {
                vectorPoints[i] = trailPoint + zOffsetVector;
            }
        }
        // Extra entries from a longer earlier point set, or last call's closing point, are dropped
        // here.
        int difference = vectorPoints.Count - trailPoints.Count;
        if (difference > 0)
        {
            vectorPoints.RemoveRange(trailPoints.Count, difference);
        }

        // With closeLoop, 3 trail points give 4 line points, the last repeating the first; the
        // next call trims it and adds it again.
        if (closeLoop)
        {
            vectorPoints.Add(transform.TransformPoint(trailPoints[0]));
        }
    }

    /// <summary>
    /// Points are used as given, already in world space, and are not converted through the
    /// transform.
    /// </summary>
    public void UpdateWorldPoints(List<Vector3> points)
    {
        if (points.Count == 0)
        {
            // Replacing the empty list only rebinds the parameter, so the caller's list is not
            // changed.
            points = new List<Vector3>(2);
        }

        if (worldTrailPoints.Length != points.Count)
        {
            worldTrailPoints = new Vector3[points.Count];
        }

        Vector3 zOffsetVector = Vector3.forward * zOffset;

        for (int i = 0; i < points.Count; i++)
        {
            Vector3 trailPoint = points[i];
            worldTrailPoints[i] = trailPoint;
            if (vectorPoints.Count < i + 1)
            {
                vectorPoints.Add(trailPoint + zOffsetVector);
            }
            else
            {
                vectorPoints[i] = trailPoint + zOffsetVector;
            }
        }

        int difference = vectorPoints.Count - points.Count;
        if (difference > 0)
        {
            vectorPoints.RemoveRange(points.Count, difference);
        }

        if (closeLoop)
        {
            vectorPoints.Add(points[0]);
        }
    }

    /// <summary>
    /// Writes worldTrailPoints back into trailPoints as local positions, first trimming trailPoints
    /// to the same count.
    /// </summary>
    public void UpdateWorldPointsToLocalPoints()
    {
        if (worldTrailPoints.Length < trailPoints.Count)
        {
            trailPoints.RemoveRange(worldTrailPoints.Length, trailPoints.Count - worldTrailPoints.Length);
        }

        for (int i = 0; i < worldTrailPoints.Length; i++)
        {
            Vector3 localPos = transform.InverseTransformPoint(worldTrailPoints[i]);

            if (trailPoints.Count > i)
            {
                trailPoints[i] = localPos;
            }
            else
            {
                trailPoints.Add(localPos);
            }
        }
    }

    public void UpdateVectorLine()
    {
        if (railSprite == null)
        {
            return;
        }

        float lineWidth = 1.0f;

        if (railSprite != null)
        {
            // Pixels per world unit of the sprite. For example, a 32-pixel-high texture at 100
            // pixels per unit on a 1080-pixel screen gives 32 × 1080 / 1000 = 34.56.
            float unitSizeX = railSprite.rect.height / railSprite.bounds.size.y;
            lineWidth = railSprite.texture.height * (Screen.height / (unitSizeX * 10.0f));
        }

        if (vectorLine == null)
        {
            vectorLine = new VectorLine(name, vectorPoints, railSprite.texture, lineWidth, LineType.Continuous, Joins.Fill);
            vectorLine.layer = gameObject.layer;
            vectorLine.textureScale = railSprite.texture.width / (float)railSprite.texture.height;
        }

        if (vectorLine != null)
        {
            vectorLine.lineWidth = lineWidth;
            vectorLine.Draw3D();

            if (startCap != null)
            {
                startCap.gameObject.SetActive(!closeLoop);
            }

            if (endCap != null)
            {
                endCap.gameObject.SetActive(!closeLoop);
            }

            UpdateEndCap();
        }
    }

    public void UpdateEndCap()
    {
        if (vectorLine == null)
        {
            return;
        }

        // A closed loop has no ends. Two points are the minimum needed to get a direction.
        if (!closeLoop && worldTrailPoints.Length >= 2)
        {
            Vector3 pos1;
            Vector3 dir1;
            pos1 = worldTrailPoints[0];
            dir1 = worldTrailPoints[1];

            if (startCap != null)
            {
                startCap.position = pos1;
                // The start cap's right axis points from the first point toward the second.
                startCap.right = (dir1 - pos1).normalized;
            }

            pos1 = worldTrailPoints[worldTrailPoints.Length - 1];
            dir1 = worldTrailPoints[worldTrailPoints.Length - 2];

            if (endCap != null)
            {
                endCap.position = pos1;
                // The end cap's right axis points away from the second-to-last point, continuing
                // the line outward.
                endCap.right = (pos1 - dir1).normalized;
            }
        }
    }

    /// <summary>
    /// Call to reset all caps initialized and reinit them on the next frame
    /// </summary>
    public static void ResetLines()
    {
        // Only the name set is cleared. Registration happens again only when a Railings instance
        // runs Awake.
        if (capsInitialized != null)
        {
            capsInitialized.Clear();
        }
    }

    public Vector3 RandomPositionInPath()
    {
        // Without a drawn line, a segment between neighbouring world points is picked and a random
        // point on it is chosen.
        if (vectorLine == null || vectorLine.points3.Count == 0)
        {
            int numberOfPoints = worldTrailPoints.Length;
            if (numberOfPoints > 0)
            {
                numberOfPoints--;
                // The integer Range excludes its maximum. With 4 points, last index 3, the segment
                // start is 0 to 2. With a single point both ends are point 0.
                int details = Random.Range(0, numberOfPoints);
                details = Mathf.Max(0, details);

                Vector3 p1 = worldTrailPoints[details];
                Vector3 p2 = worldTrailPoints[Mathf.Min(details + 1, numberOfPoints)];

                return Vector3.Lerp(p1, p2, Random.value);
            }
            else
            {
                return this.transform.position;
            }
        }
        // Samples a random fraction along the drawn line, which includes zOffset and any closing
        // segment.
        return vectorLine.GetPoint3D01(Random.value);
    }
}

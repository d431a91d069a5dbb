// Stand-in for Vectrosity (VectorLine and its enums): keeps the points and settings and computes splines; draws nothing.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public enum LineType
    {
        Continuous
    }

    public enum Joins
    {
        Fill,
        Weld
    }

    public enum EndCap
    {
        Both
    }

    public class VectorLine
    {
        private static readonly Dictionary<string, Texture2D[]> endCaps = new Dictionary<string, Texture2D[]>();

        /// <summary>A line has one of the two: points2 for 2D points, points3 for 3D ones.</summary>
        public List<Vector2> points2;
        public List<Vector3> points3;
        public Material material;
        public float lineWidth;
        public int layer;
        public bool active = true;
        public float textureScale = 1f;
        public float textureOffset;
        private List<Color32> colors;
        private string mEndCap;

        /// <summary>
        /// The name, texture, line type and joins are ignored in this stub, while Vectrosity's
        /// constructor uses them to set up the line.
        /// </summary>
        public VectorLine(string name, List<Vector3> points, Texture texture, float width, LineType lineType, Joins joins)
        {
            points3 = points;
            lineWidth = width;
        }

        public VectorLine(string name, List<Vector2> points, Texture texture, float width, LineType lineType, Joins joins)
        {
            points2 = points;
            lineWidth = width;
        }

        public static void SetEndCap(string name, EndCap capType, params Texture2D[] textures)
        {
            endCaps[name] = textures;
        }

        public string endCap
        {
            get { return mEndCap; }
            set
            {
                if (!string.IsNullOrEmpty(value) && !endCaps.ContainsKey(value))
                {
                    Debug.LogError("VectorLine: end cap \"" + value + "\" was never set up");
                    return;
                }
                mEndCap = value;
            }
        }

        public int GetSegmentNumber()
        {
            // Only points3 is counted, so this throws on a line made from 2D points; Vectrosity
            // counts the segments of either kind.
            return Mathf.Max(0, points3.Count - 1);
        }

        public void SetWidth(float width)
        {
            lineWidth = width;
        }

        public void SetColors(List<Color32> lineColors)
        {
            colors = new List<Color32>(lineColors);
        }

        /// <summary>
        /// Empty in this stub; in Vectrosity, Draw and Draw3D rebuild the line's mesh from its
        /// points.
        /// </summary>
        public void Draw()
        {
        }

        public void Draw3D()
        {
        }

        /// <summary>The point at fraction t of the line's length, along points3.</summary>
        public Vector3 GetPoint3D01(float t)
        {
            if (points3.Count < 2)
            {
                return points3.Count == 1 ? points3[0] : Vector3.zero;
            }
            float total = 0f;
            for (int i = 1; i < points3.Count; i++)
            {
                total += Vector3.Distance(points3[i - 1], points3[i]);
            }
            float left = Mathf.Clamp01(t) * total;
            for (int i = 1; i < points3.Count; i++)
            {
                float length = Vector3.Distance(points3[i - 1], points3[i]);
                if (left <= length && length > 0f)
                {
                    return Vector3.Lerp(points3[i - 1], points3[i], left / length);
                }
                left -= length;
            }
            return points3[points3.Count - 1];
        }

        /// <summary>Fills the line of 2D points with segments + 1 points of a Catmull-Rom spline through splinePoints.</summary>
        public void MakeSpline(Vector2[] splinePoints, int segments)
        {
            int n = splinePoints.Length;
            if (n < 2 || segments < 1)
            {
                Debug.LogError("VectorLine.MakeSpline needs at least 2 points and 1 segment");
                return;
            }
            points2.Clear();
            for (int i = 0; i <= segments; i++)
            {
                float t = i * (n - 1) / (float)segments;
                int k = Mathf.Min((int)t, n - 2);
                float u = t - k;
                points2.Add(CatmullRom(splinePoints[Mathf.Max(k - 1, 0)], splinePoints[k], splinePoints[k + 1], splinePoints[Mathf.Min(k + 2, n - 1)], u));
            }
        }

        private static Vector2 CatmullRom(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float u)
        {
            float u2 = u * u;
            float u3 = u2 * u;
            return 0.5f * (2f * p1 + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 + (3f * p1 - p0 - 3f * p2 + p3) * u3);
        }
    }
}

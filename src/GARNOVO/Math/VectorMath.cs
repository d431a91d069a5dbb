using UnityEngine;

namespace GARNOVO.Math
{
    /// <summary>
    /// Vector2 helpers that work in place, and transform aiming.
    /// </summary>
    public static class VectorMath
    {
        /// <summary>
        /// Dot product of a and b.
        /// </summary>
        public static float V2_Dot(Vector2 a, Vector2 b)
        {
            return a.x * b.x + a.y * b.y;
        }

        /// <summary>
        /// Makes v unit length; a zero vector stays zero.
        /// </summary>
        public static void V2_Normalize(ref Vector2 v)
        {
            float length = Mathf.Sqrt(v.x * v.x + v.y * v.y);
            if (length > 1E-05f)
            {
                v.x /= length;
                v.y /= length;
            }
            else
            {
                v.x = 0f;
                v.y = 0f;
            }
        }

        /// <summary>
        /// Reflects v off the surface with the given unit normal.
        /// </summary>
        public static void V2_Reflect(ref Vector2 v, Vector2 normal)
        {
            float twiceDot = 2f * V2_Dot(v, normal);
            v.x -= twiceDot * normal.x;
            v.y -= twiceDot * normal.y;
        }

        /// <summary>
        /// result = a at t = 0, b at t = 1 (unclamped).
        /// </summary>
        public static void V2_Lerp(ref Vector2 result, Vector2 a, Vector2 b, float t)
        {
            result.x = a.x + (b.x - a.x) * t;
            result.y = a.y + (b.y - a.y) * t;
        }

        /// <summary>
        /// Turns transform about axis so that its right points at target.
        /// </summary>
        public static void TransformLookAt(this Transform transform, Vector3 target, Vector3 axis)
        {
            Vector3 direction = Vector3.ProjectOnPlane(target - transform.position, axis);
            if (direction.sqrMagnitude < 1E-10f)
            {
                return;
            }
            transform.rotation = Quaternion.LookRotation(axis, Vector3.Cross(axis, direction));
        }
    }
}

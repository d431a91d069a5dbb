/*
 * Converts between viewport points, whose z is eye distance, and points whose z is depth
 * normalized to [-1, 1] between the clip planes. The mapping is linear for orthographic cameras
 * and hyperbolic for perspective ones, and the two methods invert each other.
 */
using UnityEngine;
using System.Linq;

public static class CameraExtensions
{
    public static Vector3 WorldToNormalizedViewportPoint(this Camera camera, Vector3 point)
    {
        point = camera.WorldToViewportPoint(point);

        float clipRange = camera.farClipPlane - camera.nearClipPlane;

        if (camera.orthographic)
        {
            point.z = 2f * (point.z - camera.nearClipPlane) / clipRange - 1f; // new range is  [-1..1]
        }
        else
        {
            // Near maps to -1 and far to 1; with near 1 and far 3, z 2 gives 0.5.
            point.z = (camera.farClipPlane + camera.nearClipPlane) / clipRange + 1f / point.z * (-2f * camera.farClipPlane * camera.nearClipPlane / clipRange);//from -1 to 1
        }
        return point;
    }

    public static Vector3 NormalizedViewportToWorldPoint(this Camera camera, Vector3 point)
    {
        float clipRange = camera.farClipPlane - camera.nearClipPlane;

        if (camera.orthographic)
        {
            point.z = (point.z + 1f) * clipRange * 0.5f + camera.nearClipPlane;  // undo normalization
        }
        else
        {
            // With near 1 and far 3, 0.5 gives back 2.
            point.z = -2f * camera.farClipPlane * camera.nearClipPlane / clipRange / (point.z - (camera.farClipPlane + camera.nearClipPlane) / clipRange);
        }

        return camera.ViewportToWorldPoint(point);
    }
}

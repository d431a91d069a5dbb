using UnityEngine;

/// <summary>
/// Casts a 2D cone of sight from this object along its right side, fieldOfView degrees wide and
/// distance long, cut short by the obstacles it meets. The outline it finds each frame is what the
/// renderer beside it shows.
/// </summary>
public class VisibilityCaster2D : MonoBehaviour
{
    /// <summary>
    /// Width of the cone, in degrees.
    /// </summary>
    public float fieldOfView = 90f;
    public float distance = 10f;
    public LayerMask obstaclesMask;
    public int raysCount = 16;

    /// <summary>
    /// The cone's outline in world space: this object's position, then the end of each ray from
    /// one side of the cone to the other.
    /// </summary>
    public Vector3[] points { get; protected set; } = new Vector3[0];

    private void LateUpdate()
    {
        int rays = Mathf.Max(raysCount, 2);
        if (points.Length != rays + 1)
        {
            points = new Vector3[rays + 1];
        }

        Vector3 origin = transform.position;
        float facing = Mathf.Atan2(transform.right.y, transform.right.x) * Mathf.Rad2Deg;
        points[0] = origin;
        for (int i = 0; i < rays; i++)
        {
            float angle = (facing - fieldOfView * 0.5f + fieldOfView * i / (rays - 1)) * Mathf.Deg2Rad;
            Vector2 direction = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
            RaycastHit2D hit = Physics2D.Raycast(origin, direction, distance, obstaclesMask.value);
            float length = hit.collider != null ? hit.distance : distance;
            points[i + 1] = origin + (Vector3)(direction * length);
        }
    }
}

/*
 * Static ballistics helpers that solve the launch velocity from one point to another under
 * Physics.gravity, for a fixed speed or a fixed angle, and the flight time for a velocity. The 3D
 * solvers split the offset into horizontal distance and height, compute a pitch angle, and tilt
 * the flat direction by it. The 2D samplers trace a parabola in the x/y plane under Physics2D
 * gravity, as world points or, through Camera.main, as screen points.
 */
using UnityEngine;

public class BallisticUtils : MonoBehaviour
{
    public static Vector3 BallisticVelocity(Vector3 origin, Vector3 target, float velocity, out bool isViable, bool returnHighAngle = true)
    {
        // get directions
        Vector3 direction = target - origin;
        float height = direction.y;
        direction.y = 0f;
        float distance = direction.magnitude;
        float squareVelocity = velocity * velocity;

        // calculate
        float a = squareVelocity * squareVelocity;
        // a and b are the two sides of the discriminant v⁴ − g(g·d² + 2·h·v²); when a < b this
        // speed cannot reach the target at any angle.
        float b = Physics.gravity.magnitude * (Physics.gravity.magnitude * distance * distance + 2 * height * squareVelocity);

        // check
        if (a < b)
        {
            isViable = false;
            return Vector3.zero;
        }
        else
        {
            isViable = true;
            // tan(angle) = (v² ± √(a − b)) / (g·d): the + root is the steep lob, the − root the
            // flatter shot.
            float angle = Mathf.Atan((squareVelocity + (returnHighAngle ? 1f : -1f) * Mathf.Sqrt(a - b)) / (Physics.gravity.magnitude * distance));
            Vector3 unitY = Vector3.Cross(direction, Vector3.up);
            Vector3 directionVelocity = Quaternion.AngleAxis((angle * Mathf.Rad2Deg), unitY) * direction.normalized * velocity;
            return directionVelocity;
        }
    }

    public static float BallisticTimeOfFlight(Vector3 origin, Vector3 target, Vector3 velocity)
    {
        float h = (target - origin).y;
        float v = velocity.magnitude;
        float xzV = new Vector2(velocity.x, velocity.z).magnitude;
        float xzV2 = velocity.y;
        float Bs = (xzV2 * xzV2) - 2 * (Physics.gravity.magnitude * h);
        // Later root of h = vy·t − g·t²/2, the time the target height is reached while descending;
        // e.g. vy 10, g 10, h 0 gives 2 s. Above the apex, Bs is negative and the result is NaN.
        return (xzV2 + Mathf.Sqrt(Bs)) / Physics.gravity.magnitude;
    }

    public static Vector3 BallisticVelocityForFixedAngle(Vector3 origin, Vector3 target, float angle = 45f)
    {
        // get directions
        Vector3 direction = target - origin;
        float height = direction.y;
        direction.y = 0;
        float distance = direction.magnitude;
        float gravity = Physics.gravity.magnitude;

        // calculate
        float rad = angle * Mathf.Deg2Rad;
        float cos = Mathf.Cos(rad);
        // From v² = g·d² / (d·sin2θ − 2h·cos²θ); e.g. d 10, h 0, 45°, g 9.81 gives v ≈ 9.9.
        float velocity = Mathf.Sqrt((distance * distance * gravity) / ((distance * Mathf.Sin(2 * rad)) + (2 * (-height) * cos * cos)));
        Vector3 unitY = Vector3.Cross(direction, Vector3.up);
        Vector3 directionVelocity = Quaternion.AngleAxis(angle, unitY) * direction.normalized * velocity;
        return directionVelocity;
    }

    public static Vector3 GetQuadraticCoordinates(Vector3 p0, Vector3 c0, Vector3 p1, float t)
    {
        // Quadratic Bézier: t 0 gives p0, t 1 gives p1, and t 0.5 gives 0.25·p0 + 0.5·c0 +
        // 0.25·p1.
        return Mathf.Pow((1 - t), 2/*quadratic*/)  * p0 + 2 * t * (1 - t) * c0 + Mathf.Pow(t, 2f/*quadratic*/) * p1;
    }

    public static Vector3[] GetTrajectoryPoints(Vector3 startPosition, Vector3 force, int pointsComputed = 4, float secondsComputed = 1, float gravityScale = 1)
    {
        // Check

        if (pointsComputed <= 0)
            pointsComputed = 1;

        // Initialize

        Vector3[] result = new Vector3[pointsComputed];

        // Calculate initial variables
        
        float initialVelocity = Mathf.Sqrt(force.x * force.x + force.y * force.y);
        // force's x and y act as the initial velocity; z is ignored and every output z is 0.
        float initialAngle = Mathf.Atan2(force.y, force.x);

        float dt = 0f;
        // Samples stop one step short of secondsComputed: 4 points over 1 s sample 0, 0.25, 0.5
        // and 0.75 s.
        float timeIncrement = secondsComputed / pointsComputed;
        float gravity = Physics2D.gravity.magnitude * gravityScale;

        for (int i = 0; i < pointsComputed; i++)
        {
            float distance = initialVelocity * dt;
            float distX = distance * Mathf.Cos(initialAngle);
            float distY = distance * Mathf.Sin(initialAngle) - (gravity * dt * dt) * 0.5f;

            result[i] = new Vector3(startPosition.x + distX, startPosition.y + distY, 0f);

            dt += timeIncrement;
        }

        return result;
    }

    /// <summary>
    /// Same sampling as GetTrajectoryPoints, written in place into result, one point per element,
    /// in screen space.
    /// </summary>
    public static void GetTrajectoryPoints2DNonAlloc(Vector2[] result, Vector3 startPosition, Vector3 force, float mass = 1, float drag = 0, float secondsComputed = 1, float gravityScale = 1)
    {
        // Check

        if (result == null)
            return;
        int pointsComputed = result.Length;
        if (pointsComputed == 0)
            return;

        Camera cam = Camera.main;
        if (cam == null)
            return;

        // Initialize.

        float timeIncrement = secondsComputed / pointsComputed;

        // Calculate initial variables

        float initialVelocity = Mathf.Sqrt(force.x * force.x + force.y * force.y);
        float initialAngle = Mathf.Atan2(force.y, force.x);

        float gravity = Physics2D.gravity.magnitude * gravityScale;

        // Calculate points

        float dt = 0f;
        for (int i = 0; i < pointsComputed; i++)
        {
            float distance = initialVelocity * dt;
            float distX = distance * Mathf.Cos(initialAngle);
            float distY = distance * Mathf.Sin(initialAngle) - (gravity * dt * dt) * 0.5f;

            Vector2 worldPoint = new Vector2(startPosition.x + distX, startPosition.y + distY);

            // The Vector3 screen point loses its depth when stored as a Vector2.
            result[i] = cam.WorldToScreenPoint(worldPoint);

            dt += timeIncrement;
        }
    }
}

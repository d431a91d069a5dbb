// Stand-in for the Unity engine (UnityEngine.Physics and the 3D physics types): the game makes no 3D colliders, so casts hit nothing.

namespace UnityEngine
{
    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default(RaycastHit);
            return false;
        }

        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask)
        {
            return 0;
        }
    }

    public class Collider : Component
    {
    }

    public class Rigidbody : Component
    {
    }

    public struct RaycastHit
    {
        public float distance;
    }

    public struct ContactPoint
    {
        public Vector3 point;
    }

    public class Collision
    {
        public GameObject gameObject;
        public Rigidbody rigidbody;
        public Vector3 relativeVelocity;
        public ContactPoint[] contacts = new ContactPoint[0];
    }
}

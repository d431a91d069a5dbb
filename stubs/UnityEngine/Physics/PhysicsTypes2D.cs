// Stand-in for the Unity engine (ContactFilter2D, RaycastHit2D, ContactPoint2D, Collision2D): plain results of the 2D physics stand-in.

namespace UnityEngine
{
    public struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public bool useDepth;
        public bool useNormalAngle;
        public LayerMask layerMask;
        public float minDepth;
        public float maxDepth;

        public void SetLayerMask(LayerMask layerMask)
        {
            this.layerMask = layerMask;
            useLayerMask = true;
        }

        public void SetDepth(float minDepth, float maxDepth)
        {
            this.minDepth = minDepth;
            this.maxDepth = maxDepth;
            useDepth = true;
        }
    }

    public struct RaycastHit2D
    {
        public Vector2 point;
        public Vector2 normal;
        public float distance;
        public float fraction;
        public Collider2D collider;

        public Transform transform
        {
            get
            {
                if (collider == null)
                {
                    return null;
                }
                Rigidbody2D body = collider.body;
                return body != null ? body.transform : collider.transform;
            }
        }
    }

    public struct ContactPoint2D
    {
        public Vector2 point;
    }

    public class Collision2D
    {
        public Collider2D collider;
        public Rigidbody2D rigidbody;
        public Vector2 relativeVelocity;
        internal Vector2 point;

        public GameObject gameObject
        {
            get { return collider.gameObject; }
        }

        public Transform transform
        {
            get { return rigidbody != null ? rigidbody.transform : collider.transform; }
        }

        /// <summary>
        /// Fills at most one contact point, where Unity can report two points for a box-against-box
        /// contact.
        /// </summary>
        public int GetContacts(ContactPoint2D[] contacts)
        {
            if (contacts.Length == 0)
            {
                return 0;
            }
            contacts[0].point = point;
            return 1;
        }
    }
}

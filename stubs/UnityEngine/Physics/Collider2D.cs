// Stand-in for the Unity engine (Collider2D and the box, circle, polygon and capsule colliders): world shapes registered with Physics2D while enabled.

namespace UnityEngine
{
    /// <summary>
    /// Derives each collider's world box by passing corners or polygon points through
    /// TransformPoint, or for circles the offset plus radius times the larger absolute scale;
    /// OnEnable and OnDisable register it with Physics2D, and the parent rigidbody is cached until
    /// Physics2D.bodyVersion changes.
    /// </summary>
    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;

        internal bool circle;
        internal Vector2 min, max, center;
        internal float worldRadius, depth;
        [System.NonSerialized] private Rigidbody2D mBody;
        [System.NonSerialized] private int mBodyVersion = -1;

        /// <summary>World bounds of the shape (a rotated box gives the box around its corners).</summary>
        public Bounds bounds
        {
            get
            {
                Refresh();
                return new Bounds(new Vector3((min.x + max.x) * 0.5f, (min.y + max.y) * 0.5f, depth), new Vector3(max.x - min.x, max.y - min.y, 0f));
            }
        }

        /// <summary>The rigidbody on this object or its nearest parent.</summary>
        internal Rigidbody2D body
        {
            get
            {
                if (mBodyVersion != Physics2D.bodyVersion)
                {
                    mBody = GetComponentInParent<Rigidbody2D>();
                    mBodyVersion = Physics2D.bodyVersion;
                }
                return mBody;
            }
        }

        internal bool simulated
        {
            get
            {
                Rigidbody2D b = body;
                return b == null || b.simulated;
            }
        }

        /// <summary>Updates the world shape from the transform.</summary>
        internal void Refresh()
        {
            depth = transform.position.z;
            circle = false;
            Shape();
            if (circle)
            {
                min = center - new Vector2(worldRadius, worldRadius);
                max = center + new Vector2(worldRadius, worldRadius);
            }
        }

        protected virtual void Shape()
        {
            SetRect(Vector2.zero);
        }

        protected void SetRect(Vector2 size)
        {
            Vector2 h = size * 0.5f;
            min = new Vector2(float.MaxValue, float.MaxValue);
            max = new Vector2(float.MinValue, float.MinValue);
            Add(new Vector2(-h.x, -h.y));
            Add(new Vector2(h.x, -h.y));
            Add(new Vector2(-h.x, h.y));
            Add(new Vector2(h.x, h.y));
        }

        protected void Add(Vector2 local)
        {
            Vector2 p = transform.TransformPoint(local + offset);
            min = Physics2D.Min(min, p);
            max = Physics2D.Max(max, p);
        }

        protected void OnEnable()
        {
            Physics2D.Register(this, true);
        }

        protected void OnDisable()
        {
            Physics2D.Register(this, false);
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        protected override void Shape()
        {
            SetRect(size);
        }
    }

    public class CapsuleCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(0.5f, 1f);

        protected override void Shape()
        {
            SetRect(size);
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        protected override void Shape()
        {
            Vector3 scale = transform.lossyScale;
            circle = true;
            center = transform.TransformPoint(offset);
            worldRadius = radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y));
        }
    }

    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points = { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) };

        /// <summary>
        /// This stub ignores index and replaces the one point list with a copy, unlike Unity's
        /// PolygonCollider2D, which keeps a separate path for each index.
        /// </summary>
        public void SetPath(int index, Vector2[] points)
        {
            this.points = (Vector2[])points.Clone();
        }

        protected override void Shape()
        {
            if (points.Length == 0)
            {
                SetRect(Vector2.zero);
                return;
            }
            min = new Vector2(float.MaxValue, float.MaxValue);
            max = new Vector2(float.MinValue, float.MinValue);
            for (int i = 0; i < points.Length; i++)
            {
                Add(points[i]);
            }
        }
    }
}

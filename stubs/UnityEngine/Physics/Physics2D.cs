// Stand-in for the Unity engine (UnityEngine.Physics2D): queries answered from the registered shapes, and a fixed step that moves bodies, pushes them out of static colliders and sends contact messages.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0f, -9.81f);
        public static bool queriesHitTriggers = true;
        public static bool queriesStartInColliders = true;
        public static float defaultContactOffset = 0.01f;

        internal static int bodyVersion;
        private static readonly List<Collider2D> sColliders = new List<Collider2D>();
        private static readonly List<Rigidbody2D> sBodies = new List<Rigidbody2D>();
        private static readonly HashSet<Pair> sIgnored = new HashSet<Pair>();
        private static Dictionary<Pair, Contact> sContacts = new Dictionary<Pair, Contact>();
        private static readonly List<RaycastHit2D> sHits = new List<RaycastHit2D>();
        private static readonly List<Collider2D> sFound = new List<Collider2D>();

        static Physics2D()
        {
            EngineLoop.fixedStepListeners += Step;
        }

        private struct Pair : IEquatable<Pair>
        {
            public Collider2D a, b;
            public bool trigger;

            public Pair(Collider2D a, Collider2D b, bool trigger)
            {
                this.a = a;
                this.b = b;
                this.trigger = trigger;
            }

            public bool Equals(Pair o)
            {
                return trigger == o.trigger && ((ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b)) || (ReferenceEquals(a, o.b) && ReferenceEquals(b, o.a)));
            }

            public override int GetHashCode()
            {
                return RuntimeHelpers.GetHashCode(a) + RuntimeHelpers.GetHashCode(b) + (trigger ? 1 : 0);
            }
        }

        private class Contact
        {
            public Rigidbody2D bodyA, bodyB;
            public Vector2 point;
        }

        internal static void Register(Collider2D collider, bool add)
        {
            Register(sColliders, collider, add);
        }

        internal static void Register(Rigidbody2D body, bool add)
        {
            bodyVersion++;
            Register(sBodies, body, add);
        }

        private static void Register<T>(List<T> list, T item, bool add) where T : class
        {
            int i = list.FindIndex(x => ReferenceEquals(x, item));
            if (i >= 0)
            {
                list.RemoveAt(i);
            }
            if (add)
            {
                list.Add(item);
            }
        }

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            Pair pair = new Pair(collider1, collider2, false);
            if (ignore)
            {
                sIgnored.Add(pair);
            }
            else
            {
                sIgnored.Remove(pair);
            }
        }

        // ---- Queries ----

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = -5, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            Cast(origin, 0f, direction, distance, Legacy(layerMask, minDepth, maxDepth));
            return sHits.Count > 0 ? sHits[0] : default(RaycastHit2D);
        }

        public static int Raycast(Vector2 origin, Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance = float.PositiveInfinity)
        {
            Cast(origin, 0f, direction, distance, contactFilter);
            return Copy(sHits, results);
        }

        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = -5, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            Cast(origin, 0f, direction, distance, Legacy(layerMask, minDepth, maxDepth));
            return Copy(sHits, results);
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = -5)
        {
            Cast(origin, 0f, direction, distance, Legacy(layerMask, float.NegativeInfinity, float.PositiveInfinity));
            return sHits.ToArray();
        }

        public static int Linecast(Vector2 start, Vector2 end, ContactFilter2D contactFilter, RaycastHit2D[] results)
        {
            Cast(start, 0f, end - start, (end - start).magnitude, contactFilter);
            return Copy(sHits, results);
        }

        public static int LinecastNonAlloc(Vector2 start, Vector2 end, RaycastHit2D[] results, int layerMask = -5)
        {
            Cast(start, 0f, end - start, (end - start).magnitude, Legacy(layerMask, float.NegativeInfinity, float.PositiveInfinity));
            return Copy(sHits, results);
        }

        public static int CircleCast(Vector2 origin, float radius, Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance = float.PositiveInfinity)
        {
            Cast(origin, radius, direction, distance, contactFilter);
            return Copy(sHits, results);
        }

        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = -5, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            Cast(origin, radius, direction, distance, Legacy(layerMask, minDepth, maxDepth));
            return Copy(sHits, results);
        }

        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = -5)
        {
            Cast(origin, radius, direction, distance, Legacy(layerMask, float.NegativeInfinity, float.PositiveInfinity));
            return sHits.ToArray();
        }

        public static int OverlapCircle(Vector2 point, float radius, ContactFilter2D contactFilter, Collider2D[] results)
        {
            Overlap(true, point, point, radius, contactFilter, null);
            return Copy(sFound, results);
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = -5, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            Overlap(true, point, point, radius, Legacy(layerMask, minDepth, maxDepth), null);
            return sFound.ToArray();
        }

        public static int OverlapArea(Vector2 pointA, Vector2 pointB, ContactFilter2D contactFilter, Collider2D[] results)
        {
            Overlap(false, Physics2D.Min(pointA, pointB), Physics2D.Max(pointA, pointB), 0f, contactFilter, null);
            return Copy(sFound, results);
        }

        public static int OverlapAreaNonAlloc(Vector2 pointA, Vector2 pointB, Collider2D[] results, int layerMask = -5)
        {
            Overlap(false, Physics2D.Min(pointA, pointB), Physics2D.Max(pointA, pointB), 0f, Legacy(layerMask, float.NegativeInfinity, float.PositiveInfinity), null);
            return Copy(sFound, results);
        }

        public static int OverlapCollider(Collider2D collider, ContactFilter2D contactFilter, Collider2D[] results)
        {
            collider.Refresh();
            Overlap(collider.circle, collider.circle ? collider.center : collider.min, collider.max, collider.worldRadius, contactFilter, collider);
            return Copy(sFound, results);
        }

        internal static Vector2 Min(Vector2 a, Vector2 b)
        {
            return new Vector2(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y));
        }

        internal static Vector2 Max(Vector2 a, Vector2 b)
        {
            return new Vector2(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
        }

        private static ContactFilter2D Legacy(int layerMask, float minDepth, float maxDepth)
        {
            ContactFilter2D filter = new ContactFilter2D { useTriggers = queriesHitTriggers };
            filter.SetLayerMask(layerMask);
            filter.SetDepth(minDepth, maxDepth);
            return filter;
        }

        private static int Copy<T>(List<T> found, T[] results)
        {
            int n = found.Count < results.Length ? found.Count : results.Length;
            found.CopyTo(0, results, 0, n);
            return n;
        }

        /// <summary>
        /// The filter's useNormalAngle flag is never checked here, so hits are not dropped by the
        /// angle of their normal as Unity's filtered queries would drop them.
        /// </summary>
        private static bool Accepts(Collider2D c, ContactFilter2D filter)
        {
            if (c == null || (c.isTrigger && !filter.useTriggers))
            {
                return false;
            }
            if (filter.useLayerMask && (filter.layerMask.value & (1 << c.gameObject.layer)) == 0)
            {
                return false;
            }
            if (!c.simulated)
            {
                return false;
            }
            c.Refresh();
            return !filter.useDepth || (c.depth >= filter.minDepth && c.depth <= filter.maxDepth);
        }

        /// <summary>Fills sHits with the shapes a circle (radius 0: a ray) meets moving along direction, nearest first.</summary>
        private static void Cast(Vector2 origin, float radius, Vector2 direction, float distance, ContactFilter2D filter)
        {
            sHits.Clear();
            Vector2 dir = direction.normalized;
            foreach (Collider2D c in sColliders)
            {
                if (!Accepts(c, filter))
                {
                    continue;
                }
                float t;
                Vector2 normal;
                // Any collider that is not a circle is cast against as an axis-aligned box from
                // min to max, whereas Unity's box colliders turn with their transform and its
                // polygon, edge and capsule colliders keep their own outlines.
                bool hit = c.circle ? CastCircle(origin, dir, c.center, c.worldRadius + radius, out t, out normal)
                    : CastBox(origin, dir, c.min, c.max, radius, out t, out normal);
                if (!hit || t > distance || (t == 0f && !queriesStartInColliders))
                {
                    continue;
                }
                Vector2 centroid = origin + dir * t;
                Vector2 point;
                if (t == 0f)
                {
                    normal = -dir;
                    point = origin;
                }
                else if (c.circle)
                {
                    point = c.center + normal * c.worldRadius;
                }
                else
                {
                    point = centroid - normal * radius;
                }
                float fraction = float.IsInfinity(distance) || distance <= 0f ? 0f : t / distance;
                sHits.Add(new RaycastHit2D { point = point, normal = normal, distance = t, fraction = fraction, collider = c });
            }
            sHits.Sort((x, y) => x.distance.CompareTo(y.distance));
        }

        private static bool CastCircle(Vector2 o, Vector2 d, Vector2 c, float r, out float t, out Vector2 normal)
        {
            Vector2 m = o - c;
            float b = Vector2.Dot(m, d);
            float k = m.sqrMagnitude - r * r;
            t = 0f;
            normal = Vector2.zero;
            if (k <= 0f)
            {
                return true;
            }
            float disc = b * b - k;
            if (b > 0f || disc < 0f)
            {
                return false;
            }
            t = -b - Mathf.Sqrt(disc);
            normal = (o + d * t - c).normalized;
            return true;
        }

        /// <summary>A circle of radius r swept against a box: the box grown by r, with rounded corners.</summary>
        private static bool CastBox(Vector2 o, Vector2 d, Vector2 min, Vector2 max, float r, out float t, out Vector2 normal)
        {
            Vector2 lo = min - new Vector2(r, r);
            Vector2 hi = max + new Vector2(r, r);
            float enter = 0f, exit = float.PositiveInfinity;
            normal = Vector2.zero;
            for (int axis = 0; axis < 2; axis++)
            {
                float oa = axis == 0 ? o.x : o.y, da = axis == 0 ? d.x : d.y;
                float la = axis == 0 ? lo.x : lo.y, ha = axis == 0 ? hi.x : hi.y;
                if (Mathf.Abs(da) < 1e-8f)
                {
                    if (oa < la || oa > ha)
                    {
                        t = 0f;
                        return false;
                    }
                    continue;
                }
                float t1 = (la - oa) / da, t2 = (ha - oa) / da;
                if (t1 > t2)
                {
                    float s = t1;
                    t1 = t2;
                    t2 = s;
                }
                if (t1 > enter)
                {
                    enter = t1;
                    normal = axis == 0 ? new Vector2(-Mathf.Sign(da), 0f) : new Vector2(0f, -Mathf.Sign(da));
                }
                exit = Mathf.Min(exit, t2);
            }
            t = enter;
            if (enter > exit)
            {
                return false;
            }
            Vector2 p = o + d * t;
            if (r > 0f && (p.x < min.x || p.x > max.x) && (p.y < min.y || p.y > max.y))
            {
                Vector2 corner = new Vector2(p.x < min.x ? min.x : max.x, p.y < min.y ? min.y : max.y);
                return CastCircle(o, d, corner, r, out t, out normal);
            }
            return true;
        }

        /// <summary>Fills sFound with the shapes that overlap or touch a circle (center a) or a box (a..b), as Unity's Overlap* counts them.</summary>
        private static void Overlap(bool circle, Vector2 a, Vector2 b, float radius, ContactFilter2D filter, Collider2D self)
        {
            sFound.Clear();
            foreach (Collider2D c in sColliders)
            {
                if (c != self && Accepts(c, filter) && Depth(circle, a, b, radius, c, out _) >= 0f)
                {
                    sFound.Add(c);
                }
            }
        }

        /// <summary>How deep shape 1 lies in collider c (negative: apart), and the normal to push shape 1 out along.</summary>
        private static float Depth(bool circle, Vector2 a, Vector2 b, float radius, Collider2D c, out Vector2 normal)
        {
            if (circle && c.circle)
            {
                Vector2 d = a - c.center;
                float len = d.magnitude;
                normal = len > 0f ? d / len : Vector2.up;
                return radius + c.worldRadius - len;
            }
            if (circle || c.circle)
            {
                Vector2 center = circle ? a : c.center;
                Vector2 min = circle ? c.min : a, max = circle ? c.max : b;
                float depth = CircleInBox(center, circle ? radius : c.worldRadius, min, max, out normal);
                if (!circle)
                {
                    normal = -normal;
                }
                return depth;
            }
            float dx = Mathf.Min(b.x - c.min.x, c.max.x - a.x);
            float dy = Mathf.Min(b.y - c.min.y, c.max.y - a.y);
            if (dx < dy)
            {
                normal = new Vector2(a.x + b.x < c.min.x + c.max.x ? -1f : 1f, 0f);
                return dx;
            }
            normal = new Vector2(0f, a.y + b.y < c.min.y + c.max.y ? -1f : 1f);
            return dy;
        }

        private static float CircleInBox(Vector2 center, float radius, Vector2 min, Vector2 max, out Vector2 normal)
        {
            Vector2 closest = Physics2D.Max(min, Physics2D.Min(max, center));
            Vector2 d = center - closest;
            float len = d.magnitude;
            if (len > 0f)
            {
                normal = d / len;
                return radius - len;
            }
            float left = center.x - min.x, right = max.x - center.x, down = center.y - min.y, up = max.y - center.y;
            float side = Mathf.Min(Mathf.Min(left, right), Mathf.Min(down, up));
            normal = side == left ? new Vector2(-1f, 0f) : side == right ? new Vector2(1f, 0f) : side == down ? new Vector2(0f, -1f) : Vector2.up;
            return radius + side;
        }

        private static float Depth(Collider2D x, Collider2D y, out Vector2 normal)
        {
            return Depth(x.circle, x.circle ? x.center : x.min, x.max, x.worldRadius, y, out normal);
        }

        // ---- Fixed step ----

        private static bool Collides(Collider2D x, Collider2D y)
        {
            return !sIgnored.Contains(new Pair(x, y, false));
        }

        private static bool IsDynamic(Rigidbody2D body)
        {
            return body != null && body.bodyType == RigidbodyType2D.Dynamic;
        }

        private static void Step()
        {
            float dt = Time.fixedDeltaTime;
            bodyVersion++;
            foreach (Rigidbody2D body in sBodies.ToArray())
            {
                if (body != null && body.simulated)
                {
                    body.Integrate(dt);
                }
            }

            List<Collider2D> all = new List<Collider2D>();
            foreach (Collider2D c in sColliders)
            {
                if (c != null && c.simulated)
                {
                    c.Refresh();
                    all.Add(c);
                }
            }

            // Only dynamic bodies are pushed, and only out of non-trigger colliders that are not
            // on dynamic bodies, so two dynamic bodies pass through each other here, unlike Unity,
            // whose solver separates them.
            foreach (Collider2D c in all)
            {
                Rigidbody2D body = c.body;
                if (c.isTrigger || !IsDynamic(body))
                {
                    continue;
                }
                c.Refresh();
                foreach (Collider2D s in all)
                {
                    if (s.isTrigger || IsDynamic(s.body) || !Collides(c, s))
                    {
                        continue;
                    }
                    Vector2 normal;
                    float depth = Depth(c, s, out normal);
                    if (depth > 0f)
                    {
                        body.Push(normal, depth);
                        c.Refresh();
                    }
                }
            }

            foreach (Collider2D c in all)
            {
                c.Refresh();
            }

            Dictionary<Pair, Contact> contacts = new Dictionary<Pair, Contact>();
            for (int i = 0; i < all.Count; i++)
            {
                Collider2D x = all[i];
                Rigidbody2D bx = x.body;
                if (bx == null)
                {
                    continue;
                }
                for (int j = 0; j < all.Count; j++)
                {
                    Collider2D y = all[j];
                    Rigidbody2D by = y.body;
                    if (j == i || (by != null && j < i) || by == bx || !Collides(x, y))
                    {
                        continue;
                    }
                    bool trigger = x.isTrigger || y.isTrigger;
                    bool paired = trigger ? bx.bodyType != RigidbodyType2D.Static || (by != null && by.bodyType != RigidbodyType2D.Static)
                        : IsDynamic(bx) || IsDynamic(by);
                    Vector2 normal;
                    if (!paired || Depth(x, y, out normal) <= (trigger ? 0f : -2f * defaultContactOffset))
                    {
                        continue;
                    }
                    Pair pair = new Pair(x, y, trigger);
                    contacts[pair] = new Contact { bodyA = pair.a.body, bodyB = pair.b.body, point = ContactPoint(pair.a, pair.b) };
                }
            }

            Dictionary<Pair, Contact> previous = sContacts;
            sContacts = contacts;
            foreach (KeyValuePair<Pair, Contact> entry in contacts)
            {
                Send(entry.Key, entry.Value, previous.ContainsKey(entry.Key) ? "Stay2D" : "Enter2D");
            }
            foreach (KeyValuePair<Pair, Contact> entry in previous)
            {
                if (!contacts.ContainsKey(entry.Key))
                {
                    Send(entry.Key, entry.Value, "Exit2D");
                }
            }
        }

        private static Vector2 ContactPoint(Collider2D x, Collider2D y)
        {
            Vector2 normal;
            Depth(x, y, out normal);
            if (x.circle)
            {
                return x.center - normal * x.worldRadius;
            }
            if (y.circle)
            {
                return y.center + normal * y.worldRadius;
            }
            return (Physics2D.Max(x.min, y.min) + Physics2D.Min(x.max, y.max)) * 0.5f;
        }

        private static void Send(Pair pair, Contact contact, string phase)
        {
            string name = (pair.trigger ? "OnTrigger" : "OnCollision") + phase;
            Send(pair.a, contact.bodyA, pair.b, contact.bodyB, contact.point, pair.trigger, name);
            Send(pair.b, contact.bodyB, pair.a, contact.bodyA, contact.point, pair.trigger, name);
        }

        private static void Send(Collider2D self, Rigidbody2D selfBody, Collider2D other, Rigidbody2D otherBody, Vector2 point, bool trigger, string name)
        {
            if (self == null)
            {
                return;
            }
            object arg = other;
            if (!trigger)
            {
                Vector2 v = otherBody != null ? otherBody.stepVelocity : Vector2.zero;
                Vector2 own = selfBody != null ? selfBody.stepVelocity : Vector2.zero;
                arg = new Collision2D { collider = other, rigidbody = otherBody, relativeVelocity = v - own, point = point };
            }
            GameObject go = self.gameObject;
            Messages.Send(go, name, arg, true);
            if (selfBody != null && selfBody.gameObject != go)
            {
                Messages.Send(selfBody.gameObject, name, arg, true);
            }
        }
    }
}

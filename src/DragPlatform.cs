/*
 * Carries bodies resting on a moving 2D platform by parenting them to its transform. Collision
 * callbacks decide which touching objects qualify and attach them. FixedUpdate measures the
 * platform's per-step movement and drops children not confirmed since the previous step. The list
 * and the dictionary hold the same entries, one for ordered removal and one for lookup.
 */
using UnityEngine;
using System.Collections.Generic;

public class DragPlatform : MonoBehaviour
{
    protected Vector3 lastPosition, speed;
    protected List<ParentedTransformInfo> transformsParented = new List<ParentedTransformInfo>();
    protected Dictionary<Transform, ParentedTransformInfo> transformsToInfos = new Dictionary<Transform, ParentedTransformInfo>();
    /// <summary>
    /// Size one, so only the first contact point is read.
    /// </summary>
    protected ContactPoint2D[] contactPoints = new ContactPoint2D[1];

    public class ParentedTransformInfo
    {
        public Transform transform;
        /// <summary>
        /// Starts true so a newly attached object survives its first FixedUpdate check.
        /// </summary>
        public bool lastFrameDetected = true;

        public ParentedTransformInfo (Transform transform_)
        {
            transform = transform_;
        }
    }

    void Start ()
    {
        lastPosition = transform.position;
    }

    void OnEnable ()
    {
        // Resetting here keeps the first speed after re-enabling at zero instead of the distance
        // moved while disabled.
        lastPosition = transform.position;
    }

    void OnCollisionEnter2D (Collision2D collision)
    {
        CheckAdd(collision);
    }

    void OnCollisionStay2D (Collision2D collision)
    {
        Transform target = collision.gameObject.transform;
        if (target != null && target != transform)
        {
            Vector2 gravity = Physics2D.gravity;
            Vector2 position = target.position;

            int numberOfContacts = collision.GetContacts(contactPoints);
            if (numberOfContacts > 0)
            {
                Vector2 contact = contactPoints[0].point;
                position.x -= contact.x;
                position.y -= contact.y;
            }

            // After normalising, a dot product with gravity above -0.707 means the target is more
            // than about 45 degrees off straight above the contact, so it is ignored. Offsets of
            // 0.05 or less skip the test.
            if (position.magnitude > 0.05f)
            {
                GARNOVO.Math.VectorMath.V2_Normalize(ref position);
                GARNOVO.Math.VectorMath.V2_Normalize(ref gravity);
                float dotProduct = GARNOVO.Math.VectorMath.V2_Dot(gravity, position);
                if (dotProduct > -0.707f)
                    return;
            }

            ParentedTransformInfo info;
            if (transformsToInfos.TryGetValue(target, out info))
                info.lastFrameDetected = true;
            else
                CheckAdd(collision);
        }
    }

    protected void CheckAdd (Collision2D collision)
    {
        Transform target = collision.transform;

        // Objects already under any DragPlatform, this one included, are left alone.
        if (target.parent != null)
        {
            DragPlatform parent = target.parent.GetComponent<DragPlatform>();
            if (parent != null)
                return;
        }

        if (target.parent != transform && target.root.gameObject.activeInHierarchy)
        {
            ParentedTransformInfo info;
            if (transformsToInfos.TryGetValue(target, out info))
                info.lastFrameDetected = true;
            else
            {
                info = new ParentedTransformInfo(target);
                transformsToInfos.Add(target, info);
                transformsParented.Add(info);
            }

            target.parent = transform;

            Rigidbody2D targetRigidbody = collision.rigidbody;
            // Impulse equals the platform's last per-step displacement times the body's mass.
            if (targetRigidbody != null && targetRigidbody.mass > 0)
                targetRigidbody.AddForce(speed * targetRigidbody.mass, ForceMode2D.Impulse);
        }
    }

    void FixedUpdate ()
    {
        speed = transform.position - lastPosition;
        lastPosition = transform.position;

        // Remove invalid tranforms
        for (int i = 0; i < transformsParented.Count; i++)
        {
            // Each entry must be reconfirmed by OnCollisionStay2D before the next FixedUpdate, or
            // it is dropped below.
            ParentedTransformInfo info = transformsParented[i];
            Transform target = info.transform;
            // Destroyed targets or ones moved under another parent are forgotten without touching
            // their parent.
            if (target == null || target.parent != transform)
            {
                transformsParented.RemoveAt(i);
                transformsToInfos.Remove(target);
                i--;
            }
            else if (!target.gameObject.activeInHierarchy || !info.lastFrameDetected)
            {
                // An inactive object, or one unconfirmed since the last step, is detached to the
                // scene root.
                target.transform.parent = null;
                transformsParented.RemoveAt(i);
                transformsToInfos.Remove(target);
                i--;
            }
            else
                info.lastFrameDetected = false;
        }
    }
}

/*
 * When a solid collider from another hierarchy enters this trigger, it decides whether that object
 * is going in or coming out. It tells the listeners, then sets the object's root z to this
 * entrance's z plus insideDepth or outsideDepth. Only roots whose z already lies within minDepth
 * to maxDepth are handled.
 */
using UnityEngine;

public class PhysicalEntrance : MonoBehaviour
{
    public delegate void EntranceEvent(PhysicalEntrance entrance, Transform otherRoot, bool entering);

    public PhysicalEntrance.EntranceEvent listeners;

    public float minDepth;

    public float maxDepth = 1f;

    public float insideDepth;

    public float outsideDepth = -1f;

    [HideInInspector]
    public Vector2 vectorToInside = Vector2.right;

    public Collider2D collider2D;

    private void Awake()
    {
        // IsEntering reads this collider's bounds, so the component needs a Collider2D.
        this.collider2D = base.GetComponent<Collider2D>();
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        Transform transform = other.transform.root;
        if (transform == base.transform.root)
        {
            return;
        }
        if (other.isTrigger)
        {
            return;
        }
        // Clamp changes z only when it lies outside the range; with minDepth 0, maxDepth 1 and z
        // 1.5 it returns 1, so the root is skipped.
        if (Mathf.Clamp(transform.position.z, this.minDepth, this.maxDepth) != transform.position.z)
        {
            return;
        }
        bool isEntering = this.IsEntering(other);
        if (this.listeners != null)
        {
            this.listeners(this, transform, isEntering);
        }
        Vector3 position = transform.position;
        // With the defaults and the entrance at z 0, an entering root goes to z 0 and a leaving
        // one to z -1.
        position.z = base.transform.position.z + ((!isEntering) ? this.outsideDepth : this.insideDepth);
        transform.position = position;
    }

    protected bool IsEntering(Collider2D other)
    {
        // This is the direction from this collider's centre to the other's; the object counts as
        // entering when that direction points against vectorToInside, e.g. vectorToInside right
        // and the other to the left gives a dot of -1.
        Vector2 normalized = other.bounds.center - this.collider2D.bounds.center;
        normalized.Normalize();
        return Vector2.Dot(normalized, this.vectorToInside) < 0f;
    }
}

/*
 * Moves this object toward a point ahead of a Rigidbody2D: its starting offset from the body plus
 * the body's velocity, scaled per axis and capped at maxDistance. It moves at trackSpeed units per
 * second of in-game time. It also registers itself as a target of the adaptive orthographic camera
 * while it exists.
 */
using UnityEngine;


public class DirectionTracker : MonoBehaviour
{
    public Rigidbody2D rigidbody;
    protected Vector3 initialOffset;

    protected Transform rigidbodyTransform;

    public float maxDistance = 5.0f;
    public float trackSpeed = 1.5f;
    public Vector2 speedFactor = Vector2.one;

    protected AdaptativeOrthographicCamera adaptativeCamera;

    #region Unity Events

    void Start()
    {
        adaptativeCamera = AdaptativeOrthographicCamera.instance;
        if(adaptativeCamera != null)
        {
            adaptativeCamera.AddTarget(transform);
        }

        if(rigidbody != null)
        {
            rigidbodyTransform = rigidbody.transform;
            // The offset is stored in the body's local space, so the base point follows the body's
            // rotation and scale.
            initialOffset = rigidbodyTransform.InverseTransformPoint(transform.position);
        }
    }

    void OnDestroy()
    {
        if(adaptativeCamera != null)
        {
            adaptativeCamera.RemoveTarget(transform);
        }
    }
        
    void LateUpdate()
    {
        if(rigidbody == null) return;
            
        // Example: with speedFactor (1,1) and maxDistance 5, a velocity of (4,0) leads by 4 units,
        // while a velocity of (10,0) is capped at 5.
        Vector3 variation = Vector3.ClampMagnitude(Vector2.Scale(rigidbody.velocity, speedFactor), maxDistance);
        transform.position = Vector3.MoveTowards(transform.position, rigidbodyTransform.TransformPoint(initialOffset) + variation, trackSpeed * InGameTime.deltaTime);
    }
        
    #endregion
}

using UnityEngine;

/// <summary>
/// Turns a transform each frame so that its right side faces a target: the target transform when
/// one is set, otherwise the target position.
/// </summary>
public class LookAtPosition : MonoBehaviour
{
    /// <summary>
    /// The transform turned; this object's own when none is set.
    /// </summary>
    public Transform transformToRotate;
    public Transform targetTransform;
    public Vector3 target;

    /// <summary>
    /// Turns only around the Z axis, ignoring the depth between the two positions.
    /// </summary>
    public bool rotateOnXYOnly;

    private void Awake()
    {
        if (transformToRotate == null)
        {
            transformToRotate = transform;
        }
    }

    private void LateUpdate()
    {
        Vector3 direction = (targetTransform != null ? targetTransform.position : target) - transformToRotate.position;
        if (rotateOnXYOnly)
        {
            direction.z = 0f;
        }

        // Standing on the target gives no direction, so the last facing is kept.
        if (direction.sqrMagnitude < 0.000001f)
        {
            return;
        }

        if (rotateOnXYOnly)
        {
            transformToRotate.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
        }
        else
        {
            transformToRotate.right = direction;
        }
    }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves and zooms an orthographic camera so all its targets fit in view, within the orthographic
/// size limits and without showing anything outside the corners. A scene object: instance is null
/// where the scene has none.
/// </summary>
public class AdaptativeOrthographicCamera : MonoBehaviour
{
    /// <summary>
    /// The camera driven; the one on this object when not set.
    /// </summary>
    public Camera adaptativeCamera;

    public float minimunOrthographicSize = 5f;

    /// <summary>
    /// Zero or less means no maximum.
    /// </summary>
    public float maximumOrthographicSize = 10f;

    /// <summary>
    /// World space kept around the targets.
    /// </summary>
    public float margin = 2f;

    /// <summary>
    /// How fast position and size approach their goals, per second.
    /// </summary>
    public float followSpeed = 4f;

    /// <summary>
    /// Lower left limit of what the camera may show; equal corners mean no limits.
    /// </summary>
    public Vector3 bottomLeftCorner;

    /// <summary>
    /// Upper right limit of what the camera may show.
    /// </summary>
    public Vector3 topRightCorner;

    protected List<Transform> targets = new List<Transform>(4);
    protected bool snapNextUpdate = true;

    protected static AdaptativeOrthographicCamera mInstance;

    public static AdaptativeOrthographicCamera instance
    {
        get
        {
            return mInstance;
        }

        protected set
        {
            mInstance = value;
        }
    }

    void Awake()
    {
        if (mInstance == null)
        {
            instance = this;
        }
        else if (mInstance != this)
        {
            Destroy(this);
            return;
        }

        if (adaptativeCamera == null)
        {
            adaptativeCamera = GetComponent<Camera>();
        }
    }

    void OnDestroy()
    {
        if (mInstance == this)
        {
            instance = null;
        }
    }

    public void AddTarget(Transform target)
    {
        if (target != null && !targets.Contains(target))
        {
            targets.Add(target);
        }
    }

    public void RemoveTarget(Transform target)
    {
        targets.Remove(target);
    }

    /// <summary>
    /// Sets new corners. Unless smooth, the camera jumps inside them on its next update.
    /// </summary>
    public void OverrideLimits(Vector3 bottomLeft, Vector3 topRight, bool smooth)
    {
        bottomLeftCorner = Vector3.Min(bottomLeft, topRight);
        topRightCorner = Vector3.Max(bottomLeft, topRight);
        snapNextUpdate = !smooth;
    }

    /// <summary>
    /// Moves a camera position so the current view stays within the corners, keeping its z; a
    /// view wider or taller than the limits is centred on them.
    /// </summary>
    public Vector3 LimitWorldPositionToBounds(Vector3 position)
    {
        if (adaptativeCamera == null || bottomLeftCorner == topRightCorner)
        {
            return position;
        }

        float halfHeight = adaptativeCamera.orthographicSize;
        float halfWidth = halfHeight * adaptativeCamera.aspect;

        position.x = LimitAxis(position.x, halfWidth, bottomLeftCorner.x, topRightCorner.x);
        position.y = LimitAxis(position.y, halfHeight, bottomLeftCorner.y, topRightCorner.y);

        return position;
    }

    protected static float LimitAxis(float value, float halfView, float min, float max)
    {
        if (max - min <= halfView * 2f)
        {
            return (min + max) * 0.5f;
        }

        return Mathf.Clamp(value, min + halfView, max - halfView);
    }

    void LateUpdate()
    {
        targets.RemoveAll(t => t == null);
        if (adaptativeCamera == null || targets.Count == 0)
        {
            return;
        }

        Bounds framed = new Bounds(targets[0].position, Vector3.zero);
        for (int i = 1; i < targets.Count; i++)
        {
            framed.Encapsulate(targets[i].position);
        }

        float aspect = adaptativeCamera.aspect > 0 ? adaptativeCamera.aspect : 1f;
        float size = Mathf.Max(framed.extents.y + margin, (framed.extents.x + margin) / aspect);
        size = Mathf.Max(size, minimunOrthographicSize);
        if (maximumOrthographicSize > 0)
        {
            size = Mathf.Min(size, maximumOrthographicSize);
        }

        float t = snapNextUpdate ? 1f : Mathf.Clamp01(followSpeed * Time.deltaTime);
        snapNextUpdate = false;

        adaptativeCamera.orthographicSize = Mathf.Lerp(adaptativeCamera.orthographicSize, size, t);

        Transform cameraTransform = adaptativeCamera.transform;
        Vector3 goal = framed.center;
        goal.z = cameraTransform.position.z;
        cameraTransform.position = LimitWorldPositionToBounds(Vector3.Lerp(cameraTransform.position, goal, t));
    }
}

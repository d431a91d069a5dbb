// Stand-in for NGUI (UIRect): anchors a rectangle's edges to other objects; draws nothing.
using System;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    [Serializable]
    public class AnchorPoint
    {
        public Transform target;
        public float relative;
        public int absolute;

        public AnchorPoint() { }
        public AnchorPoint(float relative) { this.relative = relative; }

        public void Set(Transform target, float relative, int absolute)
        {
            this.target = target;
            this.relative = relative;
            this.absolute = absolute;
        }
    }

    public enum AnchorUpdate
    {
        OnEnable,
        OnUpdate,
        OnStart,
    }

    public AnchorPoint leftAnchor = new AnchorPoint(0f);
    public AnchorPoint rightAnchor = new AnchorPoint(1f);
    public AnchorPoint bottomAnchor = new AnchorPoint(0f);
    public AnchorPoint topAnchor = new AnchorPoint(1f);
    public AnchorUpdate updateAnchors = AnchorUpdate.OnUpdate;

    /// <summary>Corners in world space: bottom-left, top-left, top-right, bottom-right.</summary>
    public abstract Vector3[] worldCorners { get; }

    protected bool isAnchored
    {
        get { return leftAnchor.target != null || rightAnchor.target != null || bottomAnchor.target != null || topAnchor.target != null; }
    }

    /// <summary>Anchors all four edges to the object's rectangle with the given pixel offsets.</summary>
    public void SetAnchor(GameObject go, int left, int bottom, int right, int top)
    {
        Transform t = go != null ? go.transform : null;
        leftAnchor.Set(t, 0f, left);
        rightAnchor.Set(t, 1f, right);
        bottomAnchor.Set(t, 0f, bottom);
        topAnchor.Set(t, 1f, top);
        UpdateAnchors();
    }

    public void UpdateAnchors()
    {
        if (isAnchored)
            OnAnchor();
    }

    /// <summary>
    /// Empty in this stub, so anchoring moves and resizes nothing; in NGUI, updating the anchors
    /// places each edge at its target.
    /// </summary>
    protected virtual void OnAnchor() { }

    protected void OnEnable()
    {
        if (updateAnchors == AnchorUpdate.OnEnable)
            UpdateAnchors();
    }

    protected void Start()
    {
        UpdateAnchors();
    }

    protected void Update()
    {
        if (updateAnchors == AnchorUpdate.OnUpdate)
            UpdateAnchors();
    }
}

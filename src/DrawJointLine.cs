/*
 * Draws a textured Vectrosity line from objectToFollow to this object. Start builds a two-point
 * VectorLine whose width comes from GetScaleForOrthoView. Update moves both ends, redraws each
 * frame and resets the width when screen height changes. Enabling or disabling the component shows
 * or hides the line.
 */
using UnityEngine;
using System.Collections.Generic;
using Vectrosity;
using GARNOVO;

public class DrawJointLine : MonoBehaviour
{
    public Texture lineTexture;
    public Transform objectToFollow;
    
    [Tooltip("Pixels per unity used in te texture (same as if it was used as a sprite)")]
    [SerializeField]
    protected float pixelsPerUnit = 100f;

    protected VectorLine line;
    protected float previousScreenHeight;

    void Start()
    {
        List<Vector3> l = new List<Vector3>(2);
        l.Add(transform.position);
        l.Add(transform.position);

        previousScreenHeight = Screen.height;

        float scale = GARNOVO.VectrosityExtensions.GetScaleForOrthoView(previousScreenHeight, Camera.main.orthographicSize, lineTexture.height, pixelsPerUnit);

        line = new VectorLine("Spline", l, lineTexture, scale, LineType.Continuous, Joins.Weld);
        line.layer = gameObject.layer;
        line.textureScale = 1f;
    }

    void OnEnable()
    {
        // OnEnable can run before Start has created the line, hence the null check.
        if (line != null)
        {
            line.active = true;
        }
    }

    void OnDisable()
    {
        if (line != null)
        {
            line.active = false;
        }
    }

    // Update is called once per frame
    void Update ()
    {
        if (objectToFollow == null)
            return;

        // Width depends on screen height, so it is recomputed only when that changes.
        if (previousScreenHeight != Screen.height)
        {
            previousScreenHeight = Screen.height;
            float scale = GARNOVO.VectrosityExtensions.GetScaleForOrthoView(previousScreenHeight, Camera.main.orthographicSize, lineTexture.height, pixelsPerUnit);
            line.SetWidth(scale);
        }

        line.points3[1] = transform.position;
        line.points3[0] = objectToFollow.transform.position;
        line.Draw3D();
	}
}

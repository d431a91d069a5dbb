/*
 * Reshapes a 2D mesh fan around its last vertex. UpdateRays stores the unit direction from that
 * vertex to each other vertex. Update runs only while isDynamic keeps the component enabled; it
 * casts a Physics2D ray along each direction and moves the vertex to the hit point or to the full
 * distance. The result is written back to the MeshFilter's shared mesh, in edit mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter))]
public class DepthHole : MonoBehaviour
{
    [HideInInspector]
    [SerializeField]
    public Mesh mesh;

    [HideInInspector]
    [SerializeField]
    public MeshFilter meshFilter;

    [HideInInspector]
    [SerializeField]
    protected bool mIsDynamic = false;
    public bool isDynamic
    {
        get
        {
            return mIsDynamic;
        }

        set
        {
            mIsDynamic = value;
            // Toggling enabled is what turns per-frame Update on or off.
            enabled = value;
            if (mIsDynamic)
            {
                UpdateRays();
            }
        }
    }

    [SerializeField]
    public LayerMask shadowCastersLayerMask;

    [HideInInspector]
    [SerializeField]
    public int numberOfVertices = 8;

    [SerializeField]
    public float distance = 1f;

    protected Vector3[] rayDirections = new Vector3[0];

    void Awake ()
    {
        meshFilter = GetComponent<MeshFilter>();
        mesh = meshFilter.sharedMesh;

        // Passes the serialized value through the setter, so enabled state and rays match it after
        // loading.
        isDynamic = isDynamic;
    }
    
    // Update is called once per frame
    void Update ()
    {
        if (mesh == null)
        {
            return;
        }

        Vector3[] meshVertices = mesh.vertices;
        Vector3 lastVertex = transform.position + transform.InverseTransformDirection(meshVertices[meshVertices.Length - 1]);

        for (int i = 0; i < meshVertices.Length - 1; ++i)
        {
            Vector3 dir = transform.InverseTransformDirection(rayDirections[i]);
            Debug.DrawRay(lastVertex, dir * distance, Color.cyan);

            RaycastHit2D hit = Physics2D.Raycast(lastVertex, dir, distance, shadowCastersLayerMask.value);
            Vector3 localPoint;
            if (hit.collider != null)
            {
                localPoint = transform.InverseTransformPoint(hit.point);
                Debug.DrawRay(lastVertex, localPoint, Color.green);
            }
            else
            {
                localPoint = transform.InverseTransformPoint(transform.position + dir * distance);
            }

            // z is flattened to 0 so the mesh stays in its local plane.
            meshVertices[i] = new Vector3(localPoint.x, localPoint.y, 0f);
        }
        mesh.vertices = meshVertices;
    }

    public void UpdateRays()
    {
        if (mesh == null)
        {
            return;
        }

        Vector3[] meshVertices = mesh.vertices;
        // With fewer than three vertices, rayDirections stays as it was; eight vertices give seven
        // rays.
        if (meshVertices.Length < 3)
            return;

        Vector3 lastVertex = meshVertices[meshVertices.Length - 1];
        rayDirections = new Vector3[meshVertices.Length - 1];
        for (int i = 0; i < meshVertices.Length - 1; ++i)
        {
            rayDirections[i] = (meshVertices[i] - lastVertex).normalized;
        }
    }
}

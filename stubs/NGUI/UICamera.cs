// Stand-in for NGUI (UICamera): the UI input events and state, raised and set by whoever plays the input's part.
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);
    public delegate void VectorDelegate(GameObject go, Vector2 delta);

    public static VoidDelegate onClick;
    public static BoolDelegate onHover;
    public static BoolDelegate onPress;
    public static VectorDelegate onDrag;

    /// <summary>The camera of the last UI event (the first UICamera's camera until then).</summary>
    public static Camera currentCamera;
    /// <summary>Screen position of the last pointer event.</summary>
    public static Vector2 lastEventPosition;
    /// <summary>World position under the pointer at the last event.</summary>
    public static Vector3 lastWorldPosition;
    public static GameObject selectedObject;

    protected void Awake()
    {
        if (currentCamera == null)
            currentCamera = GetComponent<Camera>();
    }
}

/*
 * Drives a perspective camera's field of view from an orthographic camera's size, so the two zoom
 * together. Start derives one FOV-per-size ratio from the configured bounds, and LateUpdate
 * multiplies that ratio by the current orthographic size every frame.
 */
using UnityEngine;
public class AdaptativePerspectiveCloneCamera : MonoBehaviour
{
    [SerializeField]
    protected Camera adaptedCamera;
    protected Camera orthoCamera;
    [SerializeField]
    protected AdaptativeOrthographicCamera adaptativeCamera;

    [SerializeField]
    protected float minimunFOV = 15;
    [SerializeField]
    protected float maximumFOV = 30;

    protected float fovProportion = 1;


    void Start ()
    {
        if (adaptedCamera == null)
        {
            adaptedCamera = GetComponent<Camera>();
        }
        orthoCamera = adaptativeCamera.adaptativeCamera;
        int quantity = 0;
        fovProportion = 0;
        if(adaptativeCamera.maximumOrthographicSize > 0)
        {
            quantity = quantity + 1;
            // Each positive bound adds its own ratio, and the ratios are averaged below. Example:
            // maximumFOV 30 over a maximum size of 10 gives 3, and minimunFOV 15 over 5 also gives
            // 3, so the average is 3.
            fovProportion = fovProportion + (maximumFOV / adaptativeCamera.maximumOrthographicSize);
        }
        if (adaptativeCamera.minimunOrthographicSize > 0)
        {
            quantity = quantity + 1;
            fovProportion = fovProportion + (minimunFOV / adaptativeCamera.minimunOrthographicSize);
        }
        // If neither size is positive, fovProportion stays 0 and LateUpdate then sets the field of
        // view to 0.
        if (quantity > 0)
        {
            fovProportion = fovProportion / quantity;
        }
    }
    void LateUpdate ()
    {
		if(orthoCamera == null || adaptedCamera == null)
        {
            return;
        }
        adaptedCamera.fieldOfView = fovProportion * orthoCamera.orthographicSize;
    }
}

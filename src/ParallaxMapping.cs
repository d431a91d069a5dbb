/*
 * Shifts this object by the main camera's movement since last frame, scaled by zFactor and its own
 * z; Start and OnEnable reset the last camera position so re-enabling causes no jump.
 */
using UnityEngine;

/// <summary>
/// Custom z parallax mapping for sprites and 2d elements
/// </summary>
public class ParallaxMapping : MonoBehaviour 
{
	[SerializeField]
	protected float zFactor = 1f;
	protected Vector3 lastCameraPosition;
	protected Transform cameraTransform;

	private void Start ()
	{
		if (cameraTransform == null)
		{
			cameraTransform = Camera.main.transform;
		}
		lastCameraPosition = cameraTransform.position;
	}

	private void OnEnable()
	{
		if (cameraTransform == null)
		{
			cameraTransform = Camera.main.transform;
		}
		lastCameraPosition = cameraTransform.position;
	}
	
	void Update()
	{
		// For example, zFactor 1 and z 0.5: a camera move of 2 moves the object 1.
		Vector3 offset = (cameraTransform.position - lastCameraPosition)  * zFactor * transform.position.z;
		lastCameraPosition = cameraTransform.position;
		transform.position += offset;
	}
}

using UnityEngine;

/// <summary>
/// Transitions the background color of the camera SLOW-ly.
/// </summary>
public class ChangeCameraBackgroundColor : MonoBehaviour {

	/// <summary>
	/// Use Camera.main?
	/// </summary>
	[SerializeField]
	protected bool useMainCamera = false;

	/// <summary>
	/// Which object to find? Provide a different tag that has a camera attached.
	/// </summary>
	[SerializeField]
	protected string cameraTag;

	/// <summary>
	/// Which camera it belongs too
	/// </summary>
	[SerializeField]
	protected Camera camera;

	/// <summary>
	/// Our target color
	/// </summary>
	[SerializeField]
	protected Color targetColor = Color.black;


	/// <summary>
	/// From 0 (original) to 1 (targetColor)
	/// </summary>
	[Range(0,1)]
	[Tooltip("From 0 (original) to 1 (targetColor)")]
	[SerializeField]
	protected float lerpValue = 1;


	/// <summary>
	/// An assigned camera wins, then Camera.main, then the tag lookup. UpdateValue needs one of
	/// them to succeed.
	/// </summary>
	void Start () {

		if(camera == null){

			if(useMainCamera){
				camera = Camera.main;
			}
			else if(!cameraTag.Equals(string.Empty)){
				GameObject go = GameObject.FindWithTag(cameraTag);

				if(go != null){
					camera = go.GetComponent<Camera>();
				}
			}

		}

		UpdateValue(lerpValue);
	}

	public void UpdateValue(float value){
		// Lerps from the current color, not a saved original, so calls compound. Two calls at 0.5
		// leave 25% of the original; 1 jumps straight to targetColor.
		camera.backgroundColor = Color.Lerp(camera.backgroundColor, targetColor, value);
	}
}

/*
 * Each frame adds an offset to the position: a sine of level time on x and cosines on y and z,
 * each scaled by speed and amplitude.
 */
using UnityEngine;

public class CircularMovement : MonoBehaviour
{
	private void Update()
	{
		Vector3 b = Vector3.Scale(new Vector3(Mathf.Sin(Time.timeSinceLevelLoad * speed.x), Mathf.Cos(Time.timeSinceLevelLoad * speed.y), Mathf.Cos(Time.timeSinceLevelLoad * speed.z)), amplitude);
		transform.position += b;
	}

	public Vector3 speed = Vector3.one;

	public Vector3 amplitude = Vector3.one;
}

/*
 * One side of a room or cell: its direction flag, the point used to align it with another
 * entrance, and a wall object that Close shows to seal it.
 */
using GARNOVO;
using UnityEngine;

public class RoomEntrance : MonoBehaviour
{
	public Directions entrancePosition;

	public Vector3 connectPosition;

	public GameObject wallObject;

	public void Close()
	{
		if (!(wallObject == null))
		{
			wallObject.SetActive(true);
		}
	}
}

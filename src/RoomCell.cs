/*
 * Building block placed by HouseBuilder. It holds its entrances, which sides are already
 * connected, and prefab lists keyed by a set of open directions. DirectionsOpened is allDirections
 * minus directionsConnected, and connecting or closing a side removes it from that set.
 */
using System;
using GARNOVO;
using UnityEngine;

public class RoomCell : MonoBehaviour
{
	[Serializable]
	public struct DirectionToCells
	{
		public Directions direction;

		public RoomCell[] cellPrefabs;
	}

	[HideInInspector]
	public Bounds bounds;

	[HideInInspector]
	[SerializeField]
	protected Directions allDirections;

	[HideInInspector]
	public Directions directionsConnected;

	[HideInInspector]
	public int x;

	[HideInInspector]
	public int y;

	[SerializeField]
	protected RoomEntrance[] mEntrances = new RoomEntrance[0];

	[SerializeField]
	protected DirectionToCells[] cellPrefabsPerDirection = new DirectionToCells[0];

	public RoomEntrance[] entrances
	{
		get
		{
			return mEntrances;
		}
		protected set
		{
			mEntrances = value;
		}
	}

	private void Start()
	{
		// Bounds are authored in local space and converted to world space once, in place, so the
		// local values are gone after Start.
		Vector3 min = bounds.min;
		Vector3 max = bounds.max;
		min = base.transform.TransformPoint(min);
		max = base.transform.TransformPoint(max);
		bounds.SetMinMax(min, max);
	}

	public RoomCell[] CellPrefabsForDirection(Directions direction)
	{
		for (int i = 0; i < cellPrefabsPerDirection.Length; i++)
		{
			// Matching uses exact equality of the flag set, so open sides Left|Up do not match an
			// entry for Left alone.
			if (cellPrefabsPerDirection[i].direction == direction)
			{
				return cellPrefabsPerDirection[i].cellPrefabs;
			}
		}
		return null;
	}

	public Directions DirectionsOpened()
	{
		return allDirections & ~directionsConnected;
	}

	public int NumberOfEntrances()
	{
		return entrances.Length;
	}

	public void CloseEntrance(RoomEntrance entrance)
	{
		if (!(entrance == null))
		{
			directionsConnected |= entrance.entrancePosition;
			entrance.Close();
		}
	}

	public bool EntranceIsOpen(RoomEntrance entrance)
	{
		if (entrance == null)
		{
			return true;
		}
		// Any overlap with the connected sides counts as closed; a null entrance counts as open.
		if ((entrance.entrancePosition & directionsConnected) != 0)
		{
			return false;
		}
		return true;
	}
}

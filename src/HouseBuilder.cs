/*
 * Builds a random stack of RoomCell prefabs as children of this object. Build first destroys the
 * cells from the previous build. It places the base cell at the placeholder, or at this transform
 * if there is none. Then, for each floor, it asks the last cell which prefabs fit its still-open
 * directions, tries them starting from a random index, and snaps on the first one that has a
 * matching entrance. createdRoomCells holds the instantiated cells so that the next Build or
 * RemoveCreatedRoomCells can destroy them. When parentRoom is set, enemy generators found under
 * this object are merged into that room's generators.
 */
using System;
using System.Collections.Generic;
using GARNOVO;
using UnityEngine;

public class HouseBuilder : MonoBehaviour
{
	[Tooltip("If there is a parent room, the generators inside the cells are linked to the room")]
	[SerializeField]
	protected Room parentRoom;

	[SerializeField]
	protected Transform buildingPlaceholder;

	[Tooltip("Cells that can be the base of the building. It is chosen randomly")]
	[SerializeField]
	protected RoomCell[] startingCells = new RoomCell[0];

	[Tooltip("Minimum number of floors, including the ground floor")]
	public int minNumberOfFloors = 2;

	[Tooltip("Maximun number of floors, including the ground floor")]
	public int maxNumberOfFloors = 3;

	private List<RoomCell> createdRoomCells = new List<RoomCell>();

	public void BuildRandom()
	{
		if (startingCells == null || startingCells.Length == 0)
		{
			return;
		}
		// The integer overload of Random.Range excludes its upper bound, so this picks any index
		// from 0 to Length - 1.
		Build(startingCells[UnityEngine.Random.Range(0, startingCells.Length)]);
	}

	public void Build(RoomCell baseCell)
	{
		// With maxNumberOfFloors at 0 nothing happens, and cells from an earlier build are kept.
		if (baseCell == null || maxNumberOfFloors == 0)
		{
			return;
		}
		RemoveCreatedRoomCells();
		RoomCell roomCell = CreateRoomCell(baseCell);
		roomCell.transform.position = ((!(buildingPlaceholder != null)) ? base.transform.position : buildingPlaceholder.position);
		roomCell.x = 0;
		roomCell.y = 0;
		RoomCell lastCell = roomCell;
		createdRoomCells = new List<RoomCell>(maxNumberOfFloors);
		createdRoomCells.Add(roomCell);
		Directions directions = Directions.None;
		RoomCell[] cellPrefabs = null;
		int prefabCount = 0;
		// The +1 is needed because the integer Range excludes its maximum: min 2 and max 3 add
		// either 2 or 3 cells on top of the base cell.
		int floorsToAdd = UnityEngine.Random.Range(minNumberOfFloors, maxNumberOfFloors + 1);
		int i = 0;
		for (i = 0; i < floorsToAdd; i++)
		{
			directions = lastCell.DirectionsOpened();
			// This is null when the last cell has no prefab list for exactly its current set of
			// open directions, and the loop then ends with fewer floors.
			cellPrefabs = lastCell.CellPrefabsForDirection(directions);
			if (cellPrefabs == null)
			{
				break;
			}
			prefabCount = cellPrefabs.Length;
			// Starting at a random offset and wrapping with % tries every prefab once, in a random
			// rotation.
			int startFrom = UnityEngine.Random.Range(0, prefabCount);
			int prefabIndex = 0;
			for (int j = 0; j < prefabCount; j++)
			{
				prefabIndex = (j + startFrom) % prefabCount;
				RoomCell cellPrefab = cellPrefabs[prefabIndex];
				int entranceCount = cellPrefab.NumberOfEntrances();
				// A prefab with one entrance is a dead end, so it is rejected before the last
				// floor, while the last floor only accepts such prefabs. With floorsToAdd = 3,
				// steps 0 and 1 skip one-entrance prefabs and step 2 skips all others.
				if ((entranceCount == 1 && i < floorsToAdd - 1) || (entranceCount != 1 && i == floorsToAdd - 1))
				{
					continue;
				}
				Directions compatibleDirections = CompatibleDirections(lastCell, cellPrefab);
				RoomCell connectedCell = ConnectRoomCells(lastCell, cellPrefab, compatibleDirections);
				// If no prefab connects, lastCell stays the same and the next step retries from
				// it.
				if (connectedCell != null)
				{
					createdRoomCells.Add(connectedCell);
					lastCell = connectedCell;
					break;
				}
			}
		}
		if (!(parentRoom != null))
		{
			return;
		}
		// The search includes the cells just built, because CreateRoomCell parents them to this
		// transform.
		List<EnemyGenerator> list = new List<EnemyGenerator>(GetComponentsInChildren<EnemyGenerator>());
		if (list.Count > 0)
		{
			// The room's existing generators go after the newly found ones, and the array is only
			// replaced when at least one was found.
			list.AddRange(parentRoom.generators);
			parentRoom.generators = list.ToArray();
		}
	}

	/// <summary>
	/// Returns the sides r1 has not yet connected, intersected with the opposites of r2's entrance
	/// sides. For example, if r1 is connected Down and r2 has a single Down entrance, the first
	/// mask is Left|Up|Right, the second is Up, and the result is Up.
	/// </summary>
	protected Directions CompatibleDirections(RoomCell r1, RoomCell r2)
	{
		Directions possibleDirections1 = (Directions.Left | Directions.Up | Directions.Right | Directions.Down) & DirectionUtilities.GetComplementary(r1.directionsConnected);
		Directions possibleDirections2 = Directions.None;
		for (int i = 0; i < r2.entrances.Length; i++)
		{
			RoomEntrance entr = r2.entrances[i];
			possibleDirections2 |= DirectionUtilities.GetOpposite(entr.entrancePosition);
		}
		return possibleDirections1 & possibleDirections2;
	}

	/// <summary>
	/// Picks an entrance of r1 that lies in compatibleDirections, instantiates r2Prefab, and looks
	/// for its entrance facing the opposite way. It marks both sides connected and moves the new
	/// cell so the two connection points meet. It returns null when either entrance search fails,
	/// destroying the instance if one was made.
	/// </summary>
	protected RoomCell ConnectRoomCells(RoomCell r1, RoomCell r2Prefab, Directions compatibleDirections)
	{
		int entranceCount = r1.entrances.Length;
		// With no entrances, Range(0, 0) returns 0 and the loop never runs, so the method returns
		// null before instantiating.
		int startFrom = UnityEngine.Random.Range(0, entranceCount);
		int indexInEntrances = 0;
		RoomEntrance entranceR1 = null;
		for (int i = 0; i < entranceCount; i++)
		{
			indexInEntrances = (i + startFrom) % entranceCount;
			RoomEntrance tempEntr = r1.entrances[indexInEntrances];
			if (DirectionUtilities.Contains(compatibleDirections, tempEntr.entrancePosition))
			{
				entranceR1 = tempEntr;
				break;
			}
		}
		if (entranceR1 == null)
		{
			return null;
		}
		RoomCell roomCell = CreateRoomCell(r2Prefab);
		// Both cells share a position here, which the offset computed below relies on.
		roomCell.transform.position = r1.transform.position;
		entranceCount = roomCell.entrances.Length;
		startFrom = UnityEngine.Random.Range(0, entranceCount);
		RoomEntrance entranceR2 = null;
		for (int j = 0; j < entranceCount; j++)
		{
			indexInEntrances = (j + startFrom) % entranceCount;
			RoomEntrance tempEntr = roomCell.entrances[indexInEntrances];
			if (DirectionUtilities.AreEqual(entranceR1.entrancePosition, DirectionUtilities.GetOpposite(tempEntr.entrancePosition)))
			{
				entranceR2 = tempEntr;
				break;
			}
		}
		if (entranceR2 == null)
		{
			if (roomCell != null)
			{
				UnityEngine.Object.Destroy(roomCell.gameObject);
			}
			return null;
		}
		// Marking these sides connected removes them from DirectionsOpened, so the next floor is
		// chosen by the remaining open sides and CompatibleDirections will not reuse this side.
		r1.directionsConnected |= entranceR1.entrancePosition;
		roomCell.directionsConnected |= entranceR2.entrancePosition;
		// Each cell maps the entrance point through its own InverseTransformPoint, and the
		// difference is the offset subtracted from the new cell to bring its entrance onto r1's.
		Vector3 p1 = r1.transform.InverseTransformPoint(entranceR1.connectPosition);
		Vector3 p2 = roomCell.transform.InverseTransformPoint(entranceR2.connectPosition);
		Vector3 diff = p2 - p1;
		roomCell.transform.position -= diff;
		return roomCell;
	}

	protected RoomCell CreateRoomCell(RoomCell prefab)
	{
		if (prefab == null)
		{
			return null;
		}
		GameObject gameObject = GameObjectUtils.Instantiate(prefab.gameObject, true, base.transform);
		return gameObject.GetComponent<RoomCell>();
	}

	/// <summary>
	/// Unity's == treats destroyed objects as null, so the loop stops at the first entry that is
	/// already gone. The list itself is not cleared here; Build replaces it.
	/// </summary>
	public void RemoveCreatedRoomCells()
	{
		int i = 0;
		for (int count = createdRoomCells.Count; i < count; i++)
		{
			RoomCell roomCell = createdRoomCells[i];
			if (roomCell == null)
			{
				break;
			}
			UnityEngine.Object.Destroy(roomCell.gameObject);
		}
	}
}

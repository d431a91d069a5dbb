using System;
using System.Collections.Generic;
using GARNOVO;
using UnityEngine;

/// <summary>
/// Stacks random cells into a house from a base cell, one floor per step.
/// </summary>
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
		Build(startingCells[UnityEngine.Random.Range(0, startingCells.Length)]);
	}

	public void Build(RoomCell baseCell)
	{
		// Earlier cells are removed first, so building again replaces the previous house.
		if (baseCell == null || maxNumberOfFloors == 0)
		{
			return;
		}
		RemoveCreatedRoomCells();
		RoomCell roomCell = CreateRoomCell(baseCell);
		roomCell.transform.position = ((!(buildingPlaceholder != null)) ? base.transform.position : buildingPlaceholder.position);
		roomCell.x = 0;
		roomCell.y = 0;
		RoomCell roomCell2 = roomCell;
		createdRoomCells = new List<RoomCell>(maxNumberOfFloors);
		createdRoomCells.Add(roomCell);
		Directions directions = Directions.None;
		RoomCell[] array = null;
		int num = 0;
		// Floor count is inclusive of maxNumberOfFloors: min 2, max 3 gives 2 or 3.
		int num2 = UnityEngine.Random.Range(minNumberOfFloors, maxNumberOfFloors + 1);
		int i = 0;
		// Stops early when a cell has no prefab list for its open directions, so fewer floors may
		// be built.
		for (i = 0; i < num2; i++)
		{
			directions = roomCell2.DirectionsOpened();
			array = roomCell2.CellPrefabsForDirection(directions);
			if (array == null)
			{
				break;
			}
			num = array.Length;
			int num3 = UnityEngine.Random.Range(0, num);
			int num4 = 0;
			// Starts at a random index and wraps, so each prefab is tried once in random order.
			for (int j = 0; j < num; j++)
			{
				num4 = (j + num3) % num;
				RoomCell roomCell3 = array[num4];
				int num5 = roomCell3.NumberOfEntrances();
				// Single-entrance cells only cap the last floor; any other floor needs a cell that
				// leads on.
				if ((num5 == 1 && i < num2 - 1) || (num5 != 1 && i == num2 - 1))
				{
					continue;
				}
				Directions compatibleDirections = CompatibleDirections(roomCell2, roomCell3);
				RoomCell roomCell4 = ConnectRoomCells(roomCell2, roomCell3, compatibleDirections);
				if (roomCell4 != null)
				{
					createdRoomCells.Add(roomCell4);
					roomCell2 = roomCell4;
					break;
				}
			}
		}
		// Generators from the new cells are put ahead of the room's own, so the room sends their
		// waves too.
		if (!(parentRoom != null))
		{
			return;
		}
		List<EnemyGenerator> list = new List<EnemyGenerator>(GetComponentsInChildren<EnemyGenerator>());
		if (list.Count > 0)
		{
			list.AddRange(parentRoom.generators);
			parentRoom.generators = list.ToArray();
		}
	}

	protected Directions CompatibleDirections(RoomCell r1, RoomCell r2)
	{
		// Directions still free on r1, matched against the sides r2 can attach from.
		Directions directions = (Directions.Left | Directions.Up | Directions.Right | Directions.Down) & DirectionUtilities.GetComplementary(r1.directionsConnected);
		Directions directions2 = Directions.None;
		for (int i = 0; i < r2.entrances.Length; i++)
		{
			RoomEntrance roomEntrance = r2.entrances[i];
			directions2 |= DirectionUtilities.GetOpposite(roomEntrance.entrancePosition);
		}
		return directions & directions2;
	}

	/// <summary>
	/// Returns null when no free entrance of r1 matches, or the new cell has no facing entrance; a
	/// failed cell is destroyed.
	/// </summary>
	protected RoomCell ConnectRoomCells(RoomCell r1, RoomCell r2Prefab, Directions compatibleDirections)
	{
		int num = r1.entrances.Length;
		int num2 = UnityEngine.Random.Range(0, num);
		int num3 = 0;
		RoomEntrance roomEntrance = null;
		for (int i = 0; i < num; i++)
		{
			num3 = (i + num2) % num;
			RoomEntrance roomEntrance2 = r1.entrances[num3];
			if (DirectionUtilities.Contains(compatibleDirections, roomEntrance2.entrancePosition))
			{
				roomEntrance = roomEntrance2;
				break;
			}
		}
		if (roomEntrance == null)
		{
			return null;
		}
		RoomCell roomCell = CreateRoomCell(r2Prefab);
		roomCell.transform.position = r1.transform.position;
		num = roomCell.entrances.Length;
		num2 = UnityEngine.Random.Range(0, num);
		RoomEntrance roomEntrance3 = null;
		for (int j = 0; j < num; j++)
		{
			num3 = (j + num2) % num;
			RoomEntrance roomEntrance4 = roomCell.entrances[num3];
			if (DirectionUtilities.AreEqual(roomEntrance.entrancePosition, DirectionUtilities.GetOpposite(roomEntrance4.entrancePosition)))
			{
				roomEntrance3 = roomEntrance4;
				break;
			}
		}
		if (roomEntrance3 == null)
		{
			if (roomCell != null)
			{
				UnityEngine.Object.Destroy(roomCell.gameObject);
			}
			return null;
		}
		r1.directionsConnected |= roomEntrance.entrancePosition;
		roomCell.directionsConnected |= roomEntrance3.entrancePosition;
		// Offsets are compared in local space and then applied to world position, which assumes
		// both cells share rotation and scale.
		Vector3 vector = r1.transform.InverseTransformPoint(roomEntrance.connectPosition);
		Vector3 vector2 = roomCell.transform.InverseTransformPoint(roomEntrance3.connectPosition);
		Vector3 vector3 = vector2 - vector;
		roomCell.transform.position -= vector3;
		return roomCell;
	}

	protected RoomCell CreateRoomCell(RoomCell prefab)
	{
		if (prefab == null)
		{
			return null;
		}
		GameObject gameObject = GameObjectUtils.Instantiate(prefab.gameObject, true, base.transform);
		RoomCell component = gameObject.GetComponent<RoomCell>();
		return component;
	}

	public void RemoveCreatedRoomCells()
	{
		int i = 0;
		for (int count = createdRoomCells.Count; i < count; i++)
		{
			RoomCell roomCell = createdRoomCells[i];
			if (roomCell == null)
			{
				// Stops at the first destroyed entry, so later cells in the list are left alone.
				break;
			}
			UnityEngine.Object.Destroy(roomCell.gameObject);
		}
	}
}

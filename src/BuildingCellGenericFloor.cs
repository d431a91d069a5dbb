/*
 * Floor cell that, when it links to the floor above or below, swaps one randomly chosen floor tile
 * for a prefab matching the vertical direction. The ground floor gets no swap, nor does a cell
 * inside an elevator hoistway on this floor or the one below. The choice also avoids the tile
 * index used by the cell below. The tile and prefab arrays are cleared once the method finishes.
 */
using UnityEngine;
using GARNOVO;

public class BuildingCellGenericFloor : BuildingCell
{
	[Tooltip("Transform of the different floor tiles in the ground, that would be exchanged by a hole/trap in case needed")]
	public Transform[] floorTiles = new Transform[0];
	[Tooltip("Prefabs of cells to go up")]
	public GameObject[] upWayPrefabs = new GameObject[0];
	[Tooltip("Prefabs of cells to go down")]
	public GameObject[] downWayPrefabs = new GameObject[0];
	[Tooltip("Prefabs of cells to go both ways")]
	public GameObject[] bothWaysPrefabs = new GameObject[0];

	[HideInInspector]
	public int replacedTile = -1;
	/// <summary>
	/// The wall at the floor's outer end, kept only in the first and last cells of a floor: the building's ends (the
	/// first cell is mirrored, so its wall closes the entrance cell's outer side).
	/// </summary>
	public GameObject endWall;

	public override void SetConnections(BuildingDecorator decorator, Directions connections)
	{
		base.SetConnections(decorator, connections);
		if(endWall != null)
		{
			endWall.SetActive(cell == 0 || cell == decorator.cellsPerFloor - 1);
		}
		
		int tilesCount = floorTiles.Length;
		if(tilesCount == 0 || floor == 0
		|| !DirectionUtilities.ContainsAny(connections, Directions.Up|Directions.Down))
		{
			CleanUpResources();
			return;
		}

		if(decorator == null || decorator.IsInsideAHoistway(floor, cell) || decorator.IsInsideAHoistway(floor-1, cell))
		{
			CleanUpResources();
			return; //don't need any replacement since there is situated the elevator
		}

		int index = Random.Range(0, tilesCount);
		
		//to avoid clusters with the same hole
		Directions directions = decorator.CellDirectionsFromCell(floor, cell, -1, 0);
		// If the cell below replaced a tile at the same index, the index steps one either way with
		// wrap-around, so with 4 tiles index 3 stepping up becomes 0. This only helps when the
		// floor below was set up first, and with a single tile the index stays at 0.
		if(DirectionUtilities.ContainsAny(directions, Directions.Up|Directions.Down))
		{
			BuildingCellGenericFloor lowerFloor = decorator.GroundCellAt(floor-1, cell) as BuildingCellGenericFloor;
			if(lowerFloor != null && index == lowerFloor.replacedTile)
			{
				index += Random.value < 0.5 ? 1 : -1;
				if(index < 0) index = tilesCount - 1;
				else if(index >= tilesCount) index = 0;
			}
		}

		Transform chosenTile = floorTiles[index];
		if(chosenTile != null)
		{
			GameObject[] prefabs = bothWaysPrefabs;

			// Only the vertical bits choose the prefab set: up alone or down alone picks its own
			// set, and both together pick the two-way set.
			connections &= Directions.Up|Directions.Down;
			if(DirectionUtilities.AreEqual(connections, Directions.Up))
			{
				prefabs = upWayPrefabs;
			} else if(DirectionUtilities.AreEqual(connections, Directions.Down)) {
				prefabs = downWayPrefabs;
			}

			if(prefabs == null || prefabs.Length == 0)
			return;

			GameObject newTile = GameObjectUtils.Instantiate(prefabs[Random.Range(0, prefabs.Length)], false, chosenTile);

			Vector3 position = chosenTile.transform.position;
			position.z = 0.0f;

			newTile.transform.position = position;
			newTile.transform.localScale = Vector3.one;
			// Reparenting before DestroyImmediate keeps the new tile out of the destroyed tile's
			// hierarchy.
			newTile.transform.parent = chosenTile.parent;

			// Stored so the cell directly above can compare its own choice against it.
			replacedTile = index;

			DestroyImmediate(chosenTile.gameObject);
		}

		CleanUpResources();
	}

	protected void CleanUpResources()
	{
		if(floorTiles != null)
		{
			floorTiles = null;
		}

		if(upWayPrefabs != null)
		{
			upWayPrefabs = null;
		}

		if(bothWaysPrefabs != null)
		{
			bothWaysPrefabs = null;
		}
		
		if(downWayPrefabs != null)
		{
			downWayPrefabs = null;
		}
	}
}

/*
 * A mall room cell that carries its own layout options. On ConfigureCell, it replaces each proxy
 * transform with a randomly chosen troop spawner prefab for that layer, then randomly hides some
 * of its active prop groups. The placement flags say where in the street the cell may be used, and
 * isMallCell marks cells that can hold the target.
 */
using UnityEngine;

using GARNOVO;

using System;

public class MallCell : RoomCell {
	
	public enum CellType
	{
		Underground
		, Surface
	}

	[Flags]
	public enum Placement
	{
		None = 0
		, Left = 1
		, Center = 2
		, Right = 4
	}

	[Header("Mall specific")]
	public bool isMallCell;

	[BitMask(typeof(CellType))]
	public CellType type;

	[SerializeField]
	[BitMask(typeof(Placement))]
	public Placement placement = Placement.Left | Placement.Center | Placement.Right;

	[SerializeField]
	public GameObject[] propsParents = new GameObject[0];

	public Transform[] groundGeneratorProxies = new Transform[0];
	public Transform[] midgroundGeneratorProxies = new Transform[0];
	public Transform[] undergroundGeneratorProxies = new Transform[0];
	public Transform[] sewerGeneratorProxies = new Transform[0];

	public TroopSpawner[] groundTroopGenerators = new TroopSpawner[0];
	public TroopSpawner[] midgroundTroopGenerators = new TroopSpawner[0];
	public TroopSpawner[] undergroundTroopGenerators = new TroopSpawner[0];
	public TroopSpawner[] sewerTroopGenerators = new TroopSpawner[0];

	protected void PlaceTroopSpawners()
	{
		InternalPlaceTroopSpawner( groundGeneratorProxies, groundTroopGenerators );
		InternalPlaceTroopSpawner( midgroundGeneratorProxies, midgroundTroopGenerators );
		InternalPlaceTroopSpawner( undergroundGeneratorProxies, undergroundTroopGenerators );
		InternalPlaceTroopSpawner( sewerGeneratorProxies, sewerTroopGenerators );

	}

	/// <summary>
	/// For each proxy, it instantiates a random prefab under the proxy's parent at the proxy's
	/// position, then destroys the proxy. An empty proxy or prefab array does nothing.
	/// </summary>
	protected void InternalPlaceTroopSpawner( Transform[] proxies, TroopSpawner[] spawnerPrefabs )
	{
		int nSlots = proxies.Length;
		int numberOfSpawnerPrefabs = spawnerPrefabs.Length;
		if( nSlots == 0 || numberOfSpawnerPrefabs == 0 )
			return;

		for( int i = 0; i < nSlots; i++ )
		{
			Transform proxy = proxies[i];
			GameObject chosenPrefab = spawnerPrefabs[UnityEngine.Random.Range(0, numberOfSpawnerPrefabs)].gameObject;

			GameObject result = GameObjectUtils.Instantiate( chosenPrefab, true, proxy.parent );
			result.transform.position = proxy.position;
			// Unity's Destroy takes effect at the end of the frame, so the proxy still exists
			// while the rest of this loop runs.
			Destroy( proxy.gameObject );
		}
	}

	public void ConfigureCell( float propsRatio_ )
	{
		PlaceTroopSpawners();

		GameObject currentPropsParent;
		for( int i = 0; i < propsParents.Length; i++ )
		{
			currentPropsParent = propsParents[i];
			// Prop groups that are already inactive stay inactive. Each active one stays visible
			// with probability propsRatio_, so 0.5 keeps about half.
			if( currentPropsParent != null && currentPropsParent.activeInHierarchy )
				currentPropsParent.SetActive( UnityEngine.Random.value < propsRatio_ );
		}
	}

	public void DisableGenerators()
	{
		// GetComponentsInChildren without arguments finds only active spawners, which are then
		// deactivated.
		TroopSpawner[] spawners = GetComponentsInChildren<TroopSpawner>();
		for( int i = 0; i < spawners.Length; i++ )
		{
			GameObject spawner = spawners[i].gameObject;
			spawner.SetActive( false );
		}
	}

	public bool ContainsPlacement( Placement placement_ ) 
	{
		// True only when every bit of placement_ is set. Example: with Left | Center, asking for
		// Center gives 3 & 2 = 2, which is true, while asking for Left | Right gives 3 & 5 = 1,
		// which is false. None is always true.
		return ( placement & placement_ ) == placement_;
	}
}

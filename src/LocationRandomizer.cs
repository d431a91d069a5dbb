/*
 * Places resource prefabs at scene beacons of one beacon type, chosen for a difficulty level.
 * GatherBeacons groups every registered ResourceBeacon of the matching type by its level.
 * Randomize rebuilds that grouping and then fills beacons, reporting its advance through progress
 * from 0 to 1.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LocationRandomizer : MonoBehaviour {

	[Serializable]
	public struct ResourcesInfo
	{
		public Pair<DifficultyLevel,int>[] targetsPerDifficultyLevel;

		public GameObject prefab;
	}

	public ResourceBeacon.BeaconType beaconsType;

	[SerializeField]
	public ResourcesInfo[] resourcesInfo = new ResourcesInfo[0];

	protected Dictionary< DifficultyLevel, List<ResourceBeacon> > levelsToBeacons = new Dictionary< DifficultyLevel, List<ResourceBeacon> >();

	protected float mProgress;
	public float progress 
	{ 
		get { return mProgress; } 
		protected set { mProgress = value; }
	}

	/// <summary>
	/// Returns the number of resourcesInfo entries whatever level is passed. MallLevelRandomizer
	/// uses this count to weight progress.
	/// </summary>
	public int ElementsForDifficultyLevel( DifficultyLevel level ) 
	{
		return resourcesInfo.Length;
	}

	public void Randomize( DifficultyLevel difficultyLevel )
	{
		GatherBeacons();

		progress = 0f;
		InternalRandomize( difficultyLevel );
	}

	protected void InternalRandomize( DifficultyLevel difficultyLevel )
	{
		List< ResourceBeacon > beaconsForLevel = null;
		// When the requested level has no beacons, it falls back to the first list the dictionary
		// enumerates. With no beacons at all, it reports completion and places nothing.
		if( levelsToBeacons.ContainsKey( difficultyLevel ) == false )
		{
			Dictionary< DifficultyLevel, List<ResourceBeacon> >.Enumerator enumerator = levelsToBeacons.GetEnumerator(); 
			if( enumerator.MoveNext() )
				beaconsForLevel = enumerator.Current.Value;

			if( beaconsForLevel == null )
			{
				progress = 1f;
				return;
			}
		}
		else
			beaconsForLevel = levelsToBeacons[difficultyLevel];

		progress = 0f;
		// Example: 4 resourcesInfo entries give 0.25 per placed element.
		float progressPerElement = 1f / ElementsForDifficultyLevel( difficultyLevel );

		if( beaconsType != ResourceBeacon.BeaconType.Structure )
		{
			for( int i = 0; i < resourcesInfo.Length; i++ )
			{
				ResourcesInfo resourceInfo = resourcesInfo[i];
				int numberToCreate = 1;

				ResourceBeacon beacon;

		        // Each resource entry gets one randomly chosen beacon. Example: 3 entries and 5
		        // beacons fill 3 beacons and leave 2 in the list.
		        for( int j = 0; j < numberToCreate && beaconsForLevel.Count > 0; j++ ) 
				{
					int randomIndex = UnityEngine.Random.Range( 0, beaconsForLevel.Count );
					beacon = beaconsForLevel[randomIndex];
					if( beacon == null )
						continue;

			        beacon.CreateResource( resourceInfo.prefab );
			        // Removing the used beacon from the list stored in the dictionary keeps it
			        // from being picked twice until GatherBeacons rebuilds the lists.
			        beaconsForLevel.RemoveAt( randomIndex );

			        progress += progressPerElement;
			    }
			}
		}
		else
		{
			for( int i = 0; i < beaconsForLevel.Count; i++ )
			{
				ResourceBeacon beacon = beaconsForLevel[i];
				// Structure beacons are all filled, each with a null prefab.
				beacon.CreateResource( null );

				progress += progressPerElement;
			}
		}

		progress = 1f;
	}

	public void GatherBeacons() 
	{
		// Clearing first means beacons that no longer match, or are gone from
		// ResourceBeacon.beacons, are dropped on each gather.
		levelsToBeacons.Clear();

		List<ResourceBeacon> beacons = ResourceBeacon.beacons;
		for( int i = 0; i < beacons.Count; i++ ) 
		{
			ResourceBeacon beacon = beacons[i];
			if( beacon.beaconType == beaconsType )
				AddBeacon( beacon );
		}
	}

	public void AddBeacon( ResourceBeacon beacon )
	{
		if( beacon == null )
			return;

		List<ResourceBeacon> currentBeacons;
		if( levelsToBeacons.ContainsKey( beacon.level ) )
		{
			currentBeacons = levelsToBeacons[beacon.level];
			// Ignores a beacon already listed for its level, so repeated calls add no duplicates.
			if( currentBeacons.Contains( beacon ) )
				return;
		}
		else
		{
			currentBeacons = new List<ResourceBeacon>();
			levelsToBeacons.Add( beacon.level, currentBeacons );
		}

		currentBeacons.Add( beacon );
	}
}

/*
 * Builds a mall level at runtime. It lays an entrance cell, a street of basement cells and an exit
 * cell side by side, connecting each through matching entrances. It then fits the adaptive camera
 * to the street and places resources and targets. CreateLayout clears previous children and
 * refreshes the basement prefab list, then starts the RandomizeLevel coroutine. That coroutine
 * calls BuildLevel and runs each LocationRandomizer in turn, updating progress for GetProgress.
 * BuildLevel also fills basementCells and exitRoom for other components.
 */
using UnityEngine;
using GARNOVO;

using System.Collections.Generic;
using System;

public class MallLevelRandomizer : ILevelBuilder {

	public MallCell[] cellsPrefabs = new MallCell[0];

	public MallCell[] entranceCellsPrefabs = new MallCell[0];
	public MallCell[] exitCellsPrefabs = new MallCell[0];

	/// <summary>
	/// Filled by UpdateCellPrefabs with the Underground entries of cellsPrefabs. Street cells are
	/// drawn only from this list.
	/// </summary>
	private MallCell[] basementPrefabs = new MallCell[0];

	public Room exitRoom { get; set;}

	public float propsRatio = 0.5f;

	public int streetLength = 3;
	[Tooltip("Should place the target in one of the mall cells?")]
	public bool placeTargetInCells = true;

	#region AdaptativeCamera
	[Header("Camera")]
	[Tooltip( "Its width gets adapted to the playable area (the exit + the main block)" )]
	[SerializeField]
	protected AdaptativeOrthographicCamera adaptativeCamera;
	[SerializeField]
	protected Vector2 cameraMarginBottomLeft = Vector2.one;
	[SerializeField]
	protected Vector2 cameraMarginTopRight = Vector2.one;
	[SerializeField]
	protected bool preserveCameraHeight = true;
	#endregion

	#region Targets
	public LocationRandomizer targetsRandomizer;
	public LocationRandomizer resourcesRandomizer;
	#endregion Targets

	#region ILevelBuilder
	protected float mProgress;
	public override void CreateLayout()
	{
		// Walks children in reverse so that index i stays valid.
		for( int i = transform.childCount - 1; i >= 0; i-- )
		{
			Transform child = transform.GetChild(i);
			if( child == null || child.gameObject == null )
				continue;

			Destroy( child.gameObject );
		}

		UpdateCellPrefabs();

		// Falls back to Normal when there is no LevelManager instance.
		DifficultyLevel difficultyLevel = DifficultyLevel.Normal;

		LevelManager levelManager = LevelManager.instance;
		if( levelManager != null )
			difficultyLevel = levelManager.difficultyLevel;

		StartCoroutine( RandomizeLevel( difficultyLevel ) );
	}

	private System.Collections.IEnumerator RandomizeLevel( DifficultyLevel difficultyLevel )
	{
		// Waiting one frame lets the children destroyed in CreateLayout disappear, because Unity
		// applies Destroy at the end of the frame.
		yield return null;

		progress = 0f;

		// Resources are placed before targets. This order sets how their element counts are
		// weighted in progress.
		List<LocationRandomizer> randomizers = new List<LocationRandomizer>();
		if( resourcesRandomizer != null )
			randomizers.Add( resourcesRandomizer );
		if( targetsRandomizer != null )
			randomizers.Add( targetsRandomizer );

		int totalNumberOfElements = 0;
		for( int i = 0; i < randomizers.Count; i++ )
			totalNumberOfElements += randomizers[i].ElementsForDifficultyLevel( difficultyLevel );

		float updateInterval = 1f / 30f;
		float nextUpdateTime = DateTime.Now.Millisecond + updateInterval;

		int currentNumberOfElements = 0;

		BuildLevel();

		for( int i = 0; i < randomizers.Count; i++ )
		{
			LocationRandomizer randomizer = randomizers[i];
			int numberOfElements = randomizer.ElementsForDifficultyLevel( difficultyLevel );

			randomizer.Randomize( difficultyLevel );
			int previousNumberOfElements = currentNumberOfElements;
			while( randomizer.progress < 1.0f )
			{
				currentNumberOfElements = previousNumberOfElements + (int)( randomizer.progress * numberOfElements );
				progress = (float)currentNumberOfElements / (float)totalNumberOfElements;

				if( DateTime.Now.Millisecond > nextUpdateTime )
				{
					nextUpdateTime = DateTime.Now.Millisecond + updateInterval;
					yield return null;
				}
			}
			// Progress is weighted by element counts. Example: 4 resource elements and 2 target
			// elements give 4/6 ≈ 0.67 after resources and 6/6 after targets.
			progress = (float)(previousNumberOfElements + numberOfElements) / (float)totalNumberOfElements;
		}

		progress = 1f;
	}

	protected void BuildLevel()
	{
		// Picks which street cell, from 0 to streetLength - 1, must be a mall cell holding the
		// target. -1 means no street cell qualifies.
		int targetRoomIndex = UnityEngine.Random.Range( 0, streetLength );
		if( !placeTargetInCells )
			targetRoomIndex = -1;

		//Create the entrance
		MallCell lastRoomCell = CreateCellAt( entranceCellsPrefabs, false, MallCell.Placement.Left );
		MallCell currentRoomCell = null;

		Directions connectionDirection = Directions.None;
		// The entrance sits next to street cell 0, so its troop generators are turned off when the
		// target is in that cell.
		if( targetRoomIndex == 0 && lastRoomCell != null )
			lastRoomCell.DisableGenerators();

		Bounds blockBounds = new Bounds();
		// Starts from inverted extremes so the first cell's bounds replace both values through Min
		// and Max.
		Vector3 streetMin = Vector3.one * float.MaxValue;
		Vector3 streetMax = Vector3.one * float.MinValue;

		basementCells = new RoomCell[ streetLength ];
		MallCell.Placement currentPlacement = MallCell.Placement.Left;
		for( int i = 0; i < streetLength; i++ )
		{
			// Example: streetLength 3 gives Left, Center, Right. With streetLength 1, the single
			// cell uses Left.
			if( i == 0 )
				currentPlacement = MallCell.Placement.Left;
			else if( i == streetLength - 1 )
				currentPlacement = MallCell.Placement.Right;
			else
				currentPlacement = MallCell.Placement.Center;

			// Only the target index asks for an isMallCell prefab. Every other index requires
			// isMallCell to be false, because CreateCellAt compares for equality.
			currentRoomCell = CreateCellAt( basementPrefabs, i == targetRoomIndex, currentPlacement );

			connectionDirection = CompatibleDirections( lastRoomCell, currentRoomCell );
			ConnectRoomCells( lastRoomCell, currentRoomCell, connectionDirection );

			if( currentRoomCell != null )
			{
				blockBounds = currentRoomCell.gameObject.BoundsOfGameObject();
				streetMin = Vector3.Min( streetMin, blockBounds.min );
				streetMax = Vector3.Max( streetMax, blockBounds.max );
			}

			basementCells [i] = currentRoomCell;
			lastRoomCell = currentRoomCell;
		}

		//Create the exit
		currentRoomCell = CreateCellAt( exitCellsPrefabs, false, MallCell.Placement.Right );

		connectionDirection = CompatibleDirections( lastRoomCell, currentRoomCell );
		ConnectRoomCells( lastRoomCell, currentRoomCell, connectionDirection );

		// Without an exit cell, the camera is not fitted and exitRoom keeps its previous value.
		if( currentRoomCell == null )
			return;

		// The exit sits next to the last street cell, so its generators are turned off when the
		// target is there.
		if( targetRoomIndex == ( streetLength - 1 ) )
			currentRoomCell.DisableGenerators();

		if( adaptativeCamera != null )
		{
			blockBounds = currentRoomCell.gameObject.BoundsOfGameObject();
			streetMin = Vector3.Min( streetMin, blockBounds.min );
			streetMax = Vector3.Max( streetMax, blockBounds.max );

			// The margins shrink the area inward. Example: street (0,0)-(40,10) with margins (1,1)
			// becomes (1,1)-(39,9).
			streetMin += (Vector3)cameraMarginBottomLeft;
			streetMax -= (Vector3)cameraMarginTopRight;

			if( preserveCameraHeight )
			{
				// Keeps the camera's current height, measured up from the bottom of the area. In
				// the example, a height of 12 sets max.y to 13.
				float cameraHeight = adaptativeCamera.topRightCorner.y - adaptativeCamera.bottomLeftCorner.y;
				streetMax.y = streetMin.y + cameraHeight;
			}

			// Makes max at least min on every axis after the margins and height changes, so
			// corners are never inverted.
			streetMax = Vector3.Max( streetMin, streetMax );
			streetMin = Vector3.Min( streetMin, streetMax );

			adaptativeCamera.bottomLeftCorner = streetMin;
			adaptativeCamera.topRightCorner = streetMax;
		}

		exitRoom = currentRoomCell.GetComponent<Room>();
	}

	/// <summary>
	/// Returns the sides of r1 not yet connected that face an entrance of r2. Example: r1 already
	/// connected on Left and r2 having a Left entrance gives Right. A null cell gives None.
	/// </summary>
	protected Directions CompatibleDirections( RoomCell r1, RoomCell r2 )
	{
		if( r1 == null || r2 == null )
			return Directions.None;

		//Get new possible directions from r1
		Directions possibleDirections1 =
			( Directions.Left | Directions.Up | Directions.Right | Directions.Down )
			& DirectionUtilities.GetComplementary( r1.directionsConnected );

		//Get new reverse possible directions from r2
		Directions possibleDirections2 = Directions.None;
		for( int i = 0; i < r2.entrances.Length; i++ )
		{
			RoomEntrance entr = r2.entrances[i];
			possibleDirections2 |= DirectionUtilities.GetOpposite( entr.entrancePosition );
		}

		return possibleDirections1 & possibleDirections2;
	}

	//Compatible directions represent the directions that are comptaible between these two cells that havent been connected yet
	protected void ConnectRoomCells( RoomCell r1, RoomCell r2, Directions compatibleDirections )
	{
		if( r1 == null || r2 == null )
			return;

		int nEntrancesR1 = r1.entrances.Length;
		// Starts the scan at a random index and wraps around, so the entrance used varies between
		// builds while every entrance is still checked.
		int startFrom = UnityEngine.Random.Range( 0, nEntrancesR1 );

		int indexInEntrances = 0;
		RoomEntrance entranceR1 = null;
		for( int i = 0; i < nEntrancesR1; i++ )
		{
			indexInEntrances = ( i + startFrom ) % nEntrancesR1;
			RoomEntrance tempEntr = r1.entrances[indexInEntrances];

			if( DirectionUtilities.Contains( compatibleDirections, tempEntr.entrancePosition ) )
			{
				entranceR1 = tempEntr;
				break;
			}
		}
		// No free entrance on r1 means the cells stay unconnected and r2 is left where it is.
		if( entranceR1 == null )
			return;

		// Moving r2 onto r1 first gives both connect points a common origin before they are
		// aligned.
		r2.transform.position = r1.transform.position;

		int nEntrancesR2 = r2.entrances.Length;
		startFrom = UnityEngine.Random.Range( 0, nEntrancesR2 );

		RoomEntrance entranceR2 = null;
		for( int i = 0; i < nEntrancesR2; i++ )
		{
			indexInEntrances = ( i + startFrom ) % nEntrancesR2;
			RoomEntrance tempEntr = r2.entrances[indexInEntrances];

			if(
					DirectionUtilities.AreEqual( 
													entranceR1.entrancePosition, 
													DirectionUtilities.GetOpposite( tempEntr.entrancePosition ) 
													)
			)
			{
				entranceR2 = tempEntr;
				break;
			}
		}
		if( entranceR2 == null )
			return;

		// Marking the used sides keeps CompatibleDirections from offering them again in later
		// connections.
		r1.directionsConnected |= entranceR1.entrancePosition;
		r2.directionsConnected |= entranceR2.entrancePosition;

		Vector3 p1 = r1.transform.InverseTransformPoint( entranceR1.connectPosition );
		Vector3 p2 = r2.transform.InverseTransformPoint( entranceR2.connectPosition );

		Vector3 diff = p2-p1;
		// Shifts r2 by the gap between the two local connect points so that its entrance lines up
		// with r1's.
		r2.transform.position -= diff;
	}

	protected MallCell CreateCellAt( MallCell[] prefabs, bool mustHaveTarget, MallCell.Placement placement )
	{
		MallCell result = null;
		MallCell prefab = null;

		int nPrefabs = prefabs.Length;

		// The index is advanced before each check, so the scan begins at the random index plus
		// one. It still visits every prefab once. An empty array returns null.
		int indexAsking = UnityEngine.Random.Range( 0, nPrefabs );
		for( int i = 0; i < nPrefabs; i++ )
		{
			indexAsking++;
			if( indexAsking >= nPrefabs )
				indexAsking -= nPrefabs;

			MallCell temp = prefabs[indexAsking];
			if( mustHaveTarget == temp.isMallCell && temp.ContainsPlacement( placement ) )
			{
				prefab = temp;
				break;
			}
		}
		if( prefab == null )
			return null;

		GameObject objResult = GameObjectUtils.Instantiate( prefab.gameObject, false, transform );
		result = objResult.GetComponent<MallCell>();
		if( result != null )
		{
			// Builds the random house layout before configuring cells, so props and spawners of
			// the built result are configured too.
			HouseBuilder houseBuilder = result.GetComponent<HouseBuilder>();
			if( houseBuilder != null )
				houseBuilder.BuildRandom();

			// Includes the instantiated cell itself as well as any nested MallCells.
			MallCell[] cells = result.GetComponentsInChildren<MallCell>();
			for( int i = 0; i < cells.Length; i++ )
			{
				cells[i].ConfigureCell( propsRatio );
			}
		}
		else
			Debug.LogError( "Null result from prefab " + prefab );

		return result;
	}

	protected RoomCell CreateRoomCell( RoomCell prefab )
	{
		if( prefab == null )
			return null;

		GameObject currentObject = GameObjectUtils.Instantiate( prefab.gameObject, true, transform );
		RoomCell currentCell = currentObject.GetComponent<RoomCell>();
		return currentCell;
	}

	public void UpdateCellPrefabs()
	{
		List<MallCell> cityPrefabs = new List<MallCell>();

		for (int i = 0; i < cellsPrefabs.Length; i++) {
			MallCell curCell = cellsPrefabs [i];

			// Only Underground cells become street candidates. Other types are ignored.
			switch (curCell.type) {
			case MallCell.CellType.Underground:
				cityPrefabs.Add (curCell);
				continue;
			default:
				continue;
			}
		}

		if (cityPrefabs.Count == 0)
			Debug.LogError ("There were no prefabs for some categories");

		// An empty result makes every street CreateCellAt call return null.
		basementPrefabs = cityPrefabs.ToArray();
	}
	#endregion

	#region ILevelBuilder
	public override float GetProgress()
	{
		return progress;
	}

	public override int RoomsInMainPath()
	{
		return streetLength;
	}
	#endregion

	#region Properties
	public float progress 
	{ 
		get { return mProgress; } 
		protected set { mProgress = value; }
	}

	public RoomCell[] basementCells { get; protected set; }
	#endregion
}

/*
 * Adds the built mall's basement area to the nuke-safe zone of each listed atomic bomb launcher.
 * When the level starts, or right away if it has already started, it joins the bounds of the
 * randomizer's basementCells. It then appends them as one more local bounds entry on each
 * launcher's nuke-safe PlayerDetector. The start listener is removed on destroy.
 */
using System;
using GARNOVO;
using UnityEngine;
using UnityEngine.Events;


public class MallLevelSafeAreaCreator : MonoBehaviour {

	[SerializeField]
	protected MallLevelRandomizer levelRandomizer;

	[SerializeField]
	protected AtomicBombLauncher[] bombsLaunchers = new AtomicBombLauncher[0];

	#region MonoBehaviour
	void Start()
	{
		if( LevelManager.instanceAvailable == false )
			return;

		LevelManager levelManager = LevelManager.instance;
		// Subscribing only when the level has not started yet ensures the area is added exactly
		// once in either case.
		if( levelManager.started )
			OnLevelStarted();
		else
			levelManager.startListeners += OnLevelStarted;
	}

	void OnDestroy()
	{
		if( LevelManager.instanceAvailable == false )
			return;

		LevelManager levelManager = LevelManager.instance;
		levelManager.startListeners -= OnLevelStarted;
	}
	#endregion

	private void OnLevelStarted()
	{
		if( levelRandomizer == null )
			return;

		// Inverted extremes let the first cell's bounds set both corners. Null cells are skipped.
		Vector3 mallMin = Vector3.one * float.MaxValue;
		Vector3 mallMax = Vector3.one * float.MinValue;

		RoomCell cell;
		for( int i = 0; i < levelRandomizer.basementCells.Length; i++ )
		{
			cell = levelRandomizer.basementCells[i];
			if( cell == null )
				continue;

			mallMin = Vector3.Min( mallMin, cell.bounds.min );
			mallMax = Vector3.Max( mallMax, cell.bounds.max );

		}

		Bounds mallBounds = new Bounds();
		mallBounds.SetMinMax( mallMin, mallMax );

		for( int i = 0; i < bombsLaunchers.Length; i++ )
		{
			AtomicBombLauncher launcher = bombsLaunchers[i];
			if( launcher == null )
				continue;

			PlayerDetector detector = launcher.nukeSafePlayerDetector;
			if( detector == null )
				continue;

			PlayerDetector.LocalBounds[] currentBoundsArray = detector.localBounds;
			int length = currentBoundsArray.Length;

			// The detector's array is replaced by a copy one entry longer. Its existing entries
			// are kept, and the mall bounds go last in the detector's local space.
			PlayerDetector.LocalBounds[] expandedBoundsArray = new PlayerDetector.LocalBounds[length + 1];
			Array.Copy( currentBoundsArray, expandedBoundsArray, length );

			expandedBoundsArray[length] = detector.ConvertToLocalBounds( mallBounds );

			detector.localBounds = expandedBoundsArray;
		}
	}
}

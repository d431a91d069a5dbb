/*
 * Runs a timed slaughterhouse level in which the player must destroy enough carcasses of one
 * requested type before time runs out. OnLevelStarted moves the state to Playing, starts the
 * countdown and registers this object as the TimedCreator's delegate, so every spawned entity
 * arrives through OnEntityCreated. Each new carcass is tracked, and its end callback updates the
 * destroyed and missed counts. When time runs out, the creator is stopped and the component waits
 * until creation has ended. It then disables itself and compares the destroyed ratio with the
 * threshold to report victory or loss.
 */
using UnityEngine;
using UnityEngine.Events;

using System.Collections.Generic;

/// <summary>
/// Also acts as the TimedCreator's delegate so that it receives every entity the creator spawns
/// during the mission.
/// </summary>
public class LevelRulesSlaughterhouse : LevelRules, TimedCreatorDelegate {

	public delegate void CarcassEvent( Carcass carcass );

	/// <summary>
	/// Update acts only in Playing and WaitingEnd. WaitingStart is the default value, so nothing
	/// happens until OnLevelStarted runs.
	/// </summary>
	public enum State {
		WaitingStart,
		Playing,
		WaitingEnd,
		Ended
	}

	#region Configuration
	
	[Tooltip("Seconds before the gates open")]
	public float secondsForMission = 300f;
	[Tooltip("Ratio of cattles destroyed to succeed")]
	public float cattleDestroyedRatioForSuccess = 0.7f;

	[Tooltip("Player should destroy this type of carcasses")]
	public Carcass.Type typeRequested;

	[Header("Difficulty progression")]
	[SerializeField]
	protected float additionalMeatRatioNeededPerLevel = 0.05f;
	[SerializeField]
	protected float additionalSecondsPerLevel = 30f;
	#endregion

	#region Properties
	/// <summary>
	/// Counts only carcasses whose type equals typeRequested, so other types never affect the
	/// ratio.
	/// </summary>
	public int totalTargetCattleCreated { get; protected set; }
	public int targetDestroyedCount { get; protected set; }
	public int targetMissedCount { get; protected set; }
	public float currentTimeLeft { get; protected set; }
	public float currentRatioDestroyed
	{ 
		get {
			// With no target carcasses created yet, the ratio reads as 1, which is enough to win
			// whenever the threshold is below 1.
			if( totalTargetCattleCreated == 0 )
				return 1f;

			// Example: 9 destroyed out of 10 created gives 0.9.
			return (float)targetDestroyedCount / (float)totalTargetCattleCreated;
		}
	}
	public State state { get; protected set; }
	#endregion

	[SerializeField]
	protected TimedCreator timedCreator;
	[SerializeField]
	protected UnityEvent timeUpEvent;

	/// <summary>
	/// Holds every carcass this level is still subscribed to, so Unsubscribe can detach the handler
	/// from any that have not ended.
	/// </summary>
	protected List<Carcass> meatCarcasses = new List<Carcass>( 5 );
	
	public CarcassEvent carcasCreatedListeners;
	public CarcassEvent carcasDestroyedListeners;
	public CarcassEvent carcassMissedListeners;

	protected override void OnDestroy()
	{
		Unsubscribe();

		base.OnDestroy();
	}

	protected override void OnLevelStarted()
	{
		state = State.Playing;

		currentTimeLeft = secondsForMission;

		timedCreator.creatorDelegate = this;

		base.OnLevelStarted();
	}

	private void OnCarcassCreated( Carcass carcass )
	{
		if( carcass == null )
			return;

		if( carcasCreatedListeners != null )
			carcasCreatedListeners( carcass );

		// The end callback must be attached before the carcass can finish, because OnCarcassEnded
		// is what updates the destroyed and missed counters.
		carcass.endListeners += OnCarcassEnded;
		meatCarcasses.Add( carcass );

		if( carcass.carcassType == typeRequested )
			totalTargetCattleCreated++;
	}

	/// <summary>
	/// Runs once per carcass, because it detaches itself first. States other than Dead or Missed
	/// only detach the handler and remove the carcass from tracking.
	/// </summary>
	private void OnCarcassEnded( Carcass carcass, Carcass.State state )
	{
		carcass.endListeners -= OnCarcassEnded;

		if( meatCarcasses.Contains( carcass ) )
			meatCarcasses.Remove( carcass );

		if( state == Carcass.State.Dead )
		{
			// Destroyed and missed listeners are told about every carcass type. Only the counters
			// are limited to the requested type.
			if( carcasDestroyedListeners != null )
				carcasDestroyedListeners( carcass );

			if( carcass.carcassType == typeRequested )
				targetDestroyedCount++;
		}
		else if( state == Carcass.State.Missed )
		{
			if( carcassMissedListeners != null )
				carcassMissedListeners( carcass );

			if( carcass.carcassType == typeRequested )
				targetMissedCount++;
		}
	}
	
	void Update()
	{
		switch( state )
		{
			case State.Playing:
				Playing();
				break;

			case State.WaitingEnd :
				WaitingEnd();
				break;
		}
	}

	private void Playing() 
	{
		// Uses InGameTime.deltaTime rather than Unity's frame time, so the countdown follows the
		// game's own clock.
		currentTimeLeft -= InGameTime.deltaTime;

		if( currentTimeLeft <= 0 )
		{
			// Stops spawning but does not end the level yet. WaitingEnd waits until the creator
			// reports creationEnded, so late carcasses can still count.
			timedCreator.Stop();

			state = State.WaitingEnd;

			timeUpEvent.Invoke();
		}
	}	

	private void WaitingEnd() 
	{
		if( timedCreator.creationEnded )
		{
			// Disabling the component stops Update, so CheckConditions runs only once.
			enabled = false;

			state = State.Ended;

			CheckConditions();
		}
	}

	protected override void LoadDifficultyLevel( int level )
	{
		base.LoadDifficultyLevel( level );

		// Example: at level 2 the defaults become 0.7 + 0.05 * 2 = 0.8 of targets needed and 300 +
		// 2 * 30 = 360 seconds. The values are added to the current fields, so each call builds on
		// the previous values.
		cattleDestroyedRatioForSuccess += additionalMeatRatioNeededPerLevel * level;
		secondsForMission += level * additionalSecondsPerLevel;
	}	

	protected void CheckConditions()
	{
		// Detaches from carcasses still alive, so any that end after the result no longer change
		// the counters.
		Unsubscribe();

		// The comparison is strict, so reaching the ratio exactly is a loss.
		if( currentRatioDestroyed > cattleDestroyedRatioForSuccess )
			NotifyVictory();
		else 
			OnLoss( LevelManager.CompletionType.MISSION_MISSED );
	}

	protected void Unsubscribe()
	{
		Carcass listener;
		for( int i = 0; i < meatCarcasses.Count; i++ )
		{
			listener = meatCarcasses[i];
			// Skips entries that compare equal to null, such as carcasses already destroyed by
			// Unity.
			if( listener == null )
				continue;

			listener.endListeners -= OnCarcassEnded;
		}
	}

	#region TimedCreatorDelegate
	public void OnEntityCreated( TimedCreator creator, GameObject entity )
	{
		// GetComponent returns null when the entity has no Carcass, and OnCarcassCreated ignores
		// null.
		OnCarcassCreated( entity.GetComponent<Carcass>() );
	}
	#endregion
}

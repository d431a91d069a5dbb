/*
 * A mission's settings, state and placement on the map. Initialize assigns its id, area and
 * position and filters its rewards to those available in that area. The state setter makes Success
 * and Failure final. Area limits may be negative, which counts back from the highest area id.
 * AppearingMode and plannedAppearances decide how often the mission should be planned.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class Mission : MonoBehaviour {

	[Serializable]
	public class MissionStats
	{
		public int		timesTried;
		public int		timesSucceeded;
		public int		timesPerfect;

		public float	avgTimeSpent;
		public float	avgPlayersScore;
	}

	[Flags]
	public enum MissionType
	{
		/// <summary>
		/// Any sets bit 0 and bit 14, so it shares its bit 14 with Tutorial.
		/// </summary>
		Any 					= ( 1 << 0 ) | ( 1 << 14 ),
		DefendSupplies			= 1 << 1,
		DestroyIRS				= 1 << 2,

		Sewers					= 1 << 3,

		EnemyHive				= 1 << 4,
		BlackGateBuilding		= 1 << 5,
		ElectricField			= 1 << 6,
		Outskirts				= 1 << 7,
		Hospital				= 1 << 8,
		Bank					= 1 << 9,
		Slaughterhouse 			= 1 << 10,
		ClearNeighbourhood		= 1 << 11,
		FinalBoss				= 1 << 12,
		Map						= 1 << 13,
		Tutorial				= 1 << 14
	}

    public enum State
    {
		Pending,
		Success, 
		Failure,
		Locked, 
		Hidden,
		InProgress,
		Missed
    }

	[Serializable]
	public enum AppearMode
	{
		IfPossible,
		AtLeastOnce,
		Always,
		Blocked
	}

	public MissionType missionType = MissionType.DefendSupplies;

	public bool availableAtStart = true;

	public string sceneName;
	public string missionNameKey = string.Empty;
	public string missionNameKeyShort = string.Empty;
	public string missionDescriptionKey = string.Empty;
	public string missionInstructionsKey = string.Empty;

	[SerializeField]
	protected State mState = State.Pending;



	#region Rewards
	[SerializeField]
	protected MissionReward[] rewards = new MissionReward[0];
	protected MissionReward[] rewardsAvailable = new MissionReward[0];
    #endregion Rewards
    #region Placing in map
	[Header("Limit positioning")]
	[SerializeField]
	protected int minimumAreaID = 0;
	[SerializeField]
	protected int maximumAreaID = 3;

	[SerializeField]
	protected AppearMode appearingMode = AppearMode.IfPossible;

	[Header("Computed at runtime")]
	public int missionId;
	public int areaId;
	public int zipCode;

	public int plannedAppearances;
    #endregion

    #region Properties
	public State state 
	{ 
		get { return mState; }
		set { 
			if( mState == value )
				return;

			// Once a mission is Success or Failure, later assignments are ignored. Example:
			// setting Pending after Failure leaves Failure.
			if( mState == State.Success || mState == State.Failure )
				return;

			mState = value;
		} 
	}
	#endregion Properties

	public void Reset()
	{
		plannedAppearances = 0;
	}

	public void Initialize( int missionId_, int areaId_, Vector3 position_, int maxAreaId )
	{
		missionId = missionId_;
		areaId = areaId_;

		transform.position = position_;

		UpdateRewardsAvailable( maxAreaId );
	}

	/// <summary>
	/// Not serialized, so it starts false on each new instance until UpdateRewardsAvailable runs.
	/// </summary>
	[NonSerialized]
	protected	bool	rewardsUpdated 	= false;

	public void UpdateRewardsAvailable( int maxAreaId )
	{
		rewardsUpdated = true;

		List<MissionReward> temp = new List<MissionReward>( rewards.Length );

		// Keeps, in order, the non-null rewards whose own check accepts this mission's areaId.
		foreach( MissionReward reward in rewards )
		{
			if( reward == null )
				continue;

			if( reward.AvailableAtArea( areaId, maxAreaId ) == false )
				continue;

			temp.Add( reward );
		}

		rewardsAvailable = temp.ToArray();
	}

	public bool AreRewardsUpdated()
	{
		return this.rewardsUpdated;
	}

	public MissionReward[] GetRewardsAvailable()
	{
		return rewardsAvailable;
	}

    public AppearMode AppearingMode()
	{
		switch( appearingMode )
		{
			case AppearMode.AtLeastOnce : 
				// An AtLeastOnce mission already planned at least once is treated as IfPossible.
				// Reset clears the count.
				if( plannedAppearances > 0 )
					return AppearMode.IfPossible;
				break;
		}

		return appearingMode;
	}

	public bool AvailableAtArea( int areaID, int maxAreaID )
	{
		//Check if in bounds
		int max = maximumAreaID;
		// Check for WrapAround
		if( max < 0 )
			max = maxAreaID + max;
				
		int min = minimumAreaID;
		// Check for WrapAround
		if( min < 0 )
			min = maxAreaID + min;

		// Clamp leaves areaID unchanged only within min to max inclusive. If min exceeds max, no
		// area matches.
		return areaID == Mathf.Clamp( areaID, min, max );
	}

	public int AreasAvailable( int maxAreaID )
	{
		int max = maximumAreaID;
		// Check for WrapAround
		if( max < 0 )
			max = maxAreaID + max;

		int min = minimumAreaID;
		// Check for WrapAround
		if( min < 0 )
			min = maxAreaID + min;

		// Example: limits 0 to 3 give 4 areas. Min 0 and max -1 with maxAreaID 5 give 0 to 4,
		// which is 5 areas.
		return ( max - min + 1 );
	}
}

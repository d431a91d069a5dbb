using UnityEngine;

public class TopDownMissionCell : TopDownCell
{
	[SerializeField]
	protected Mission.State deathState;

	[SerializeField]
	protected Damageable damageable;

	protected int areaID;

	/// <summary>
	/// Mission type allocated in this cell
	/// </summary>
	[Tooltip("Mission type allocated in this cell")]
	public Mission.MissionType missionType = Mission.MissionType.DefendSupplies | Mission.MissionType.DestroyIRS | Mission.MissionType.Sewers | Mission.MissionType.EnemyHive | Mission.MissionType.BlackGateBuilding | Mission.MissionType.ElectricField | Mission.MissionType.Outskirts | Mission.MissionType.Hospital | Mission.MissionType.Bank | Mission.MissionType.Slaughterhouse | Mission.MissionType.ClearNeighbourhood | Mission.MissionType.FinalBoss | Mission.MissionType.Map;

	/// <summary>
	/// Should change the state when the building is destroyed?
	/// </summary>
	[Tooltip("Should change the state when the building is destroyed?")]
	[SerializeField]
	protected bool changeStateOnDeath = true;

	/// <summary>
	/// Configures the cell for fast use.
	/// </summary>
	/// <param name="x_">X index in the table.</param>
	/// <param name="y_">Y index in the table.</param>
	/// <param name="decorator">Decorator that is applying decoration to cells.</param>
	public override TopDownCell ConfigureCell(int x_, int y_, int areaID, int maxAreaID, CityDecorator decorator)
	{
		// The base configures position and decoration before the early exit, so cells without a
		// damageable still get placed.
		base.ConfigureCell(x_, y_, areaID, maxAreaID, decorator);

		// Without a damageable or with the flag off, no listener is attached and areaID stays
		// unset.
		if (damageable == null || !changeStateOnDeath)
		{
			return this;
		}

		this.areaID = areaID;
		// Subscribed once per configure; the handler is removed in OnDestroy, so configuring twice
		// would subscribe twice.
		damageable.listeners += OnMissionDestroyed;
		return this;
	}

	protected void OnMissionDestroyed(Damageable damaged)
	{
		var missionManager = MissionManager.instance;
		if (missionManager == null)
		{
			return;
		}

		// Looks up the mission by area, position and type; the zero and false arguments are passed
		// as fixed values.
		var mission = missionManager.GetMissionForCityArea(areaID, transform.position, 0, missionType, false);
		// Only a still Hidden mission is changed, so a death never overwrites a state already
		// revealed or resolved.
		if (mission == null || mission.state != Mission.State.Hidden)
		{
			return;
		}

		UpdateStateForMission(mission, deathState);
	}

	/// <summary>
	/// Update the cell to represent the new state
	/// </summary>
	/// <param name="state">New state to be represent with this cell.</param>
	public void UpdateState(Mission.State state)
	{
		var missionManager = MissionManager.instance;
		if (missionManager == null)
		{
			return;
		}

		// Unlike the death path, this applies the state whatever the mission's current state is.
		var mission = missionManager.GetMissionForCityArea(areaID, transform.position, 0, missionType, false);
		UpdateStateForMission(mission, state);
	}

	protected void UpdateStateForMission(Mission mission, Mission.State state)
	{
		if (mission == null)
		{
			return;
		}

		mission.state = state;
	}

	protected virtual void OnDestroy()
	{
		if (damageable != null)
		{
			// Unsubscribing keeps the damageable from calling back into a destroyed cell.
			damageable.listeners -= OnMissionDestroyed;
		}
	}
}

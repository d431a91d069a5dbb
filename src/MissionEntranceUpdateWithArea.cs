public class MissionEntranceUpdateWithArea : AreaDependantUpdater
{
	[UnityEngine.SerializeField]
	protected MissionEntrance entrance;
	[UnityEngine.SerializeField]
	protected Mission.State state;

	protected override bool CheckAndUpdateRequirements(int currentArea)
	{
		if (entrance == null || entrance.mission == null)
		{
			return false;
		}

		// The mission's own area is checked, not currentArea, so the state follows the area the
		// mission belongs to.
		bool set = base.CheckAndUpdateRequirements(entrance.mission.areaId);
		if (set && entrance != null)
		{
			entrance.mission.state = state;
		}
		return set;
	}
}

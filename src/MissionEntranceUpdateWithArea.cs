/// <summary>
/// Forces the linked entrance's mission into the configured state whenever the base area check
/// passes; without an entrance or mission it skips that check and returns false.
/// </summary>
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

		bool set = base.CheckAndUpdateRequirements(currentArea);
		if (set && entrance != null)
		{
			entrance.mission.state = state;
		}
		return set;
	}
}

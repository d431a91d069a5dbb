/*
 * Before a level is built, raises the random room builder's room count by difficultyLevel times
 * additionalRooms; for example, difficulty 3 with the default of 2 adds 6 rooms. Other builder
 * types are left unchanged.
 */
using GARNOVO;
using UnityEngine;

public class RoomRandomBuilderRulesDelegate : LevelRulesDelegate
{
	[Tooltip("How many rooms should be added with the difficult increments")]
	[SerializeField]
	protected int additionalRooms = 2;

	public override void OnLevelWasCreated(LevelRules rules)
	{
	}

	public override void OnLevelWillBeCreated(LevelRules rules, int difficultyLevel)
	{
		RoomRandomBuilder roomRandomBuilder = rules.levelBuilder as RoomRandomBuilder;
		if (roomRandomBuilder == null)
		{
			return;
		}
		// This adds to the current count, so each call stacks on whatever value the builder
		// already has.
		roomRandomBuilder.numberOfRooms += difficultyLevel * additionalRooms;
	}
}

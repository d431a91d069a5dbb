/*
 * Copies the room builder's progress into the level loading progress on each update, and leaves
 * progress unchanged when no builder is set.
 */
using GARNOVO;
using UnityEngine;

public class RoomBuilderLoadNotifier : LevelLoadNotifier
{
	[SerializeField]
	protected RoomRandomBuilder builder;

	protected override void UpdateProgress()
	{
		if (builder != null)
		{
			progress = builder.progress;
		}
	}
}

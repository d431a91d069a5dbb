/*
 * Before each level is built, sets the decorator's saw trap count from the difficulty level.
 */
using UnityEngine;

public class SlaughterhouseRulesDelegate : LevelRulesDelegate
{
	[SerializeField]
	protected SlaughterhouseGameplayDecorator gameplayDecorator;
	[SerializeField]
	protected int numberOfSawTraps = 1;
	[SerializeField]
	protected float additionaSawTrapsPerLevel = 1.0f;

	public override void OnLevelWillBeCreated(LevelRules rules, int difficultyLevel)
	{
		if (gameplayDecorator != null)
		{
			// Extra traps are rounded: with a base of 1 and 0.4 per level, level 3 gives 1 +
			// round(1.2) = 2.
			gameplayDecorator.slaughterTrapsToCreate = numberOfSawTraps + Mathf.RoundToInt(additionaSawTrapsPerLevel * (float)difficultyLevel);
		}
	}

	public override void OnLevelWasCreated(LevelRules rules)
	{
		
	}
}

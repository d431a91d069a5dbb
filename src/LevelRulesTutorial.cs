/*
 * Tutorial level rules that report success to the LevelManager as soon as the level starts, when
 * one is available, and erase all previous game data once the exit is reached.
 */
using UnityEngine;

public class LevelRulesTutorial : LevelRules {

	#region LevelRules
	protected override void OnLevelStarted()
	{
		base.OnLevelStarted();

		if( LevelManager.instanceAvailable )
		{			
			LevelManager.instance.OnGameEnded( LevelManager.CompletionType.SUCCESS );
		}
	}

	protected override void OnExitReached( LevelManager levelManager, LevelManager.CompletionType completionType = LevelManager.CompletionType.SUCCESS )
	{
		base.OnExitReached( levelManager, completionType );

		// The reset runs after the base exit handling, so that handling still sees the existing
		// data.
		ResetPreviousGameData.ResetAllData();
	}
	#endregion
}

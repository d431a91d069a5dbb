/*
 * Plays the end-of-level result animation by turning the LevelManager's completion type into an
 * integer animator parameter and raising the show flag. On enable it reads the current result and
 * perfect-score state from LevelManager, unless showOnEnable is off and ShowResult is left to be
 * called directly.
 */
using UnityEngine;
using TMPro;
using GARNOVO;

public class UIMissionResult : MonoBehaviour 
{
	[SerializeField]
	protected Animator animator;

	protected LevelRules levelRules;

	public static readonly int hashed_I_Result = Animator.StringToHash("I_Result");

	[SerializeField]
	protected bool showOnEnable = true;

	private void OnEnable()
	{
		levelRules = LevelManager.instance.levelRules;
		if (showOnEnable)
		{
			ShowResult(LevelManager.instance.result, levelRules.IsPerfectScore());
		}
	}

	/// <summary>
	/// DEAD maps to 0, MISSION_LOST to 1, MISSION_MISSED to 2 and SUCCESS to 3, or 4 when isPerfect
	/// is true. Any other value hides the result. Nothing happens without an animator.
	/// </summary>
	public void ShowResult(LevelManager.CompletionType levelResult,
                           bool isPerfect = false)
	{
		if (animator != null)
		{
			bool showResult = true;
			int typeOfResult = 0;
			switch(levelResult)
			{
				case LevelManager.CompletionType.DEAD:
					typeOfResult = 0;
					break;
				case LevelManager.CompletionType.MISSION_LOST:
					typeOfResult = 1;
					break;
				case LevelManager.CompletionType.MISSION_MISSED:
					typeOfResult = 2;
					break;
				case LevelManager.CompletionType.SUCCESS:
					typeOfResult = 3;
					if (isPerfect)
						typeOfResult = 4;
					break;
				default:
					showResult = false;
					break;
			}			

			// For an unmapped result the integer is still set to 0, but the show flag is false.
			animator.SetInteger(hashed_I_Result, typeOfResult);
			animator.SetBool(HashedParameters.B_SHOW, showResult);
		}
	}
}

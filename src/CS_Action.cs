/*
 * Base for cutscene actions: Parse reads the subject ID from the second token and looks it up
 * through the manager unless it is OFF, then passes all tokens to the subclass's ParseAttributes.
 * Setting hasEnded to true reports completion back to the stored manager.
 */
using System;
using UnityEngine;

public abstract class CS_Action : MonoBehaviour
{
	[HideInInspector]
	public CutSceneManager cutSceneManager;

	protected CutSceneManager.PlayerConversationInfo subjectInfo = new CutSceneManager.PlayerConversationInfo();

    protected abstract void ParseAttributes(string[] tokens);

	public virtual bool hasEnded
	{
		get
		{
			return true;
		}
		set
		{
			if (value && cutSceneManager != null)	{
				cutSceneManager.ActionEnded(this);
			}
		}
	}

	public abstract void Execute();

	public void Parse(CutSceneManager cutSceneManager_, string[] tokens)
	{
		if (tokens.Length < 2 || cutSceneManager_ == null)
			return;

		cutSceneManager = cutSceneManager_;

		// Upper-casing makes the OFF check case-insensitive.
		string idStr = tokens[1].ToUpper();
		if (!idStr.Equals("OFF"))
		{
			subjectInfo = cutSceneManager.InfoForID(idStr);
		}
		else
		{
			subjectInfo.characterID = idStr;
		}
		ParseAttributes(tokens);
	}

	/// <summary>
	/// Handles what happens when the cutscene action should be stopped/canceled in the middle.
	/// </summary>
	public virtual void Cancel()
	{
	}

}

/*
 * Turns a narrative script into a queue of actions, one per line. Each line is trimmed and split
 * on tabs, and its first token picks the action class; the new action is initialized with the
 * provider and parses the same tokens. Lines with an unknown name or starting with // yield no
 * action and are dropped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Narrative
{
	/// <summary>
	/// Parses a sequence into a play queue
	/// </summary>
	public class NarrativeActionsParser
	{
		#region Lut to actions ids

		public const string ACTION_TALK	= "TALK";

		public const string ACTION_MOOD = "MOOD";

		public const string ACTION_MUTE = "MUTE";

		public const string ACTION_GOTO = "GOTO";

		public const string ACTION_ANIMATION = "ANIM";

		public const string ACTION_CTRL_PAUSE = "CTRL_PAUSE";

		public const string ACTION_LOOK	= "LOOKAT";

		public const string ACTION_ASYNC = "ASYNC";

		public const string ACTION_FOCUS = "FOCUS";

		public const string ACTION_WAIT	= "WAIT";

		static Dictionary<string, int> lutActionToId = null;
		#endregion

		public Queue<NarrativeAction> Parse(TextAsset script, IInGameNarrativeProvider provider)
		{
			if (script == null) {
				// A missing asset yields an empty queue rather than null.
				return new Queue<NarrativeAction>();
			}

			return Parse(script.text, provider);
		}

		public Queue<NarrativeAction> Parse(String sequence, IInGameNarrativeProvider provider)
		{
			if (sequence == null) {
				return new Queue<NarrativeAction>();
			}

			string[] lines = sequence.Split(new char[] { '\n' });
			Queue<NarrativeAction> actions = new Queue<NarrativeAction>(lines.Length);
			char[] toTrim = new char[] {'\"', '\r', '\n'};

			for (int i = 0; i < lines.Length; i++)
			{
				// Quotes, carriage returns and newlines are stripped from both ends before the tab
				// split, so CRLF files parse like LF ones.
				string[] tokens = lines[i].Trim(toTrim).Split('\t');
				NarrativeAction action = ParseAction (tokens, provider);

				if (action != null) {
					actions.Enqueue (action);
				}
			}

			return actions;
		}

		public static NarrativeAction ParseAction (string[] tokens, IInGameNarrativeProvider provider, int startingIndex = 0)
		{
			if (tokens.Length < startingIndex) {
				return null;
			}
			var actionName = tokens [startingIndex].Trim ();

			// Ingore this entry
			if (actionName.StartsWith ("//")) {
				return null;
			}

			NarrativeAction action	= null;

			// Matching is case-insensitive: "talk" and "TALK" both build a talk action, and any
			// other name leaves action null.
			switch(actionName.ToUpper())
			{
			case ACTION_TALK:
				action = new NarrativeActionTalk ();
				break;
			
			case ACTION_MOOD:
				action = new NarrativeActionMood ();
				break;
			
			case ACTION_MUTE:
				action = new NarrativeActionMute ();
				break;
			
			case ACTION_GOTO:
				action = new NarrativeActionGoTo ();
				break;

			case ACTION_LOOK:
				action = new NarrativeActionLook ();
				break;

			case ACTION_ASYNC:
				action = new NarrativeActionAsync ();
				break;

			case ACTION_FOCUS:
				action = new NarrativeActionFocus ();
				break;

			case ACTION_WAIT:
				action = new NarrativeActionWait ();
				break;

			case ACTION_CTRL_PAUSE:
				action = new NarrativeActionControlPause ();
				break;

			case ACTION_ANIMATION:
				action = new NarrativeActionAnimation ();
				break;

			default:
				break;
			}

			if(action != null)
			{
				action.Initialize (provider);
				action.Parse (tokens, startingIndex);
			}

			return action;
		}
	}
}

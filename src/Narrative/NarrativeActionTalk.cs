/*
 * Runs one talk line on the action's avatar and ends when the avatar reports that the line has
 * finished.
 */
using UnityEngine;
using System;
using System.Globalization;

namespace Narrative
{
    /// <summary>
    /// Play talk action
    /// </summary>
    public class NarrativeActionTalk : NarrativeAction
    {
        protected string textToSay = string.Empty;
		protected float additionalTime = float.MinValue;

        public NarrativeActionTalk ()
        {
			
        }

        protected override void InternalExecute ()
        {
			// Without an avatar the action ends at once, so the sequence does not stall.
			if (avatar == null) {
				hasEnded = true;
				return;
			}
			avatar.Talk (textToSay, additionalTime, OnTalkEnded);
        }

        protected void OnTalkEnded()
        {
            hasEnded = true;
        }

        protected override void ParseAttributes (string[] tokens, int startingIndex)
        {
            // Tokens are counted from startingIndex: the text is the third and an optional extra
            // time the fourth. With fewer than three tokens, textToSay stays empty and
            // additionalTime stays float.MinValue.
            int length = tokens.Length - startingIndex;

            if (length < 3) // Make sure we have at least the correct number of tokens
            {
                return;
            }
            textToSay = tokens [startingIndex + 2].Trim ('\"', '\t', '\r', '\n');
			if (length >= 4) {
				additionalTime = float.Parse (tokens [startingIndex + 3], CultureInfo.InvariantCulture.NumberFormat);
			} else {
				additionalTime = 0f;
			}
        }
    }
}

/*
 * Ends after its parsed number of seconds, counted down by Update.
 */
using System.Globalization;
using UnityEngine;

namespace Narrative
{
	public class NarrativeActionWait : NarrativeAction
	{
		protected float timeToWait = 0f;

		public NarrativeActionWait ()
		{
		}

		public override void Update (float deltaTime)
		{
			timeToWait -= deltaTime;
			// Ends only once the timer goes below zero: 1 second with steps of 0.5 ends on the
			// third update.
			if (timeToWait < 0f) {
				hasEnded = true;
			}
		}

		protected override void InternalExecute ()
		{
		}

		protected override void ParseAttributes (string[] tokens, int startingIndex)
		{
			int length = tokens.Length - startingIndex;

			if (length < 2) // Make sure we have at least the correct number of tokens
			{
				return;
			}
			timeToWait = float.Parse (tokens [startingIndex + 1], CultureInfo.InvariantCulture.NumberFormat);
		}
	}
}

/*
 * Lets a scene event resume narrative playback: if the current provider's running action is a
 * control pause, it is signalled, and otherwise nothing happens.
 */
using UnityEngine;

namespace Narrative
{
	/// <summary>
	/// Indicate a pause should be resumed
	/// </summary>
	public class NarrativeControlResume : MonoBehaviour
	{
		[SerializeField] protected NarrativeHelper h;

		public void TriggerResume()
		{
			IInGameNarrativeProvider provider = NarrativeProviderHub.CurrentProvider();

			if(provider == null)
			{
				return;
			}

			NarrativeActionControlPause ctrlPause = provider.CurrentAction() as NarrativeActionControlPause;

			if(ctrlPause == null)
			{
				return;
			}

			ctrlPause.Signal();
		}
	}
}

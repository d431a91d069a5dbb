/*
 * Plays one randomly chosen narrative sequence for the current language through the provider of
 * the configured type, then fires endEvents. Awake loads the script for Localization.language and
 * reloads it on every language change; the chosen script is split into sequences by
 * NarrativeHelper.SEQUENCE_SEPARATORS. Act picks a sequence and passes SequenceEnded to the
 * provider as its completion callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Narrative
{
    /// <summary>
    /// Trigger a sequence with side effects, such as a narrative
    /// </summary>
    public class NarrativeTriggerer : MonoBehaviour
    {
        /// <summary>
        /// Utility structure that enable loading of scripts per language
        /// </summary>
        [Serializable]
        protected struct LanguageToScript
        {
            public string language;
            public TextAsset script;
        }

        [Tooltip ("Determines how to show this piece of dialogues")]
        [SerializeField]	protected NarrativeProviderType providerType;

        protected IInGameNarrativeProvider provider;

        [SerializeField]    protected UnityEvent endEvents  = null;

        [Tooltip("May contain more than one sequence, separated by tag")]
        [SerializeField]	protected List<LanguageToScript> scripts = new List<LanguageToScript>();

        /// <summary>
        /// Sequences of the last loaded language; empty until a script matches.
        /// </summary>
        protected string[] sequences = new string[0];

        void Awake ()
        {
            LoadLanguage(Localization.language);

            Localization.onLocalize += OnLanguageChanged;
        }

        void OnDestroy ()
        {
            Localization.onLocalize -= OnLanguageChanged;
        }

        /// <summary>
        /// Utility function called when the language changes
        /// </summary>
        protected void OnLanguageChanged()
        {
            LoadLanguage(Localization.language);
        }

        /// <summary>
        /// Load the script for the given language, choosing one from many available
        /// if there is no available for the language input
        /// </summary>
        /// <param name="language">Language.</param>
        public void LoadLanguage(string language)
        {
            TextAsset loadScript = null;
            for (int i = 0; i < scripts.Count; ++i)
            {
                LanguageToScript lts = scripts[i];
                // Language names are matched case-insensitively, and the first matching entry
                // wins.
                if (lts.language.ToLower() == language.ToLower())
                {
                    loadScript = lts.script;
                    break;
                }
            }

            if (loadScript == null)
            {
                // With no matching script, the previously loaded sequences stay in use.
                return;
            }

            // Empty pieces, such as those from adjacent separators, are dropped, so sequences
            // holds only non-empty text.
            sequences = loadScript.text.Split(NarrativeHelper.SEQUENCE_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Plays a random available sequence
        /// </summary>
        public void Act()
        {
            if (sequences.Length == 0)
            {
                // With nothing to play, endEvents fire at once so listeners are not left waiting.
                SequenceEnded();
                return;
            }

            provider = NarrativeProviderHub.GetProvider(providerType);
            if (provider == null)
            {
                // If no provider can be obtained, nothing plays and endEvents are not fired.
                return;
            }

            provider.Execute (sequences [UnityEngine.Random.Range (0, sequences.Length)], SequenceEnded);
        }

        void Reset()
        {
            // Unity calls Reset when the component is added or reset in the editor; this adds an
            // entry with no script for each known language not yet listed.
            foreach (string l in Localization.knownLanguages)
            {
                int i = 0;
                for (; i < scripts.Count; ++i)
                {
                    if (scripts[i].language.ToLower() == l)
                    {
                        break;
                    }
                }

                if (i == scripts.Count)
                {
                    LanguageToScript lts = new LanguageToScript();
                    lts.language = l;
                    scripts.Add(lts);
                }
            }
        }

        protected void SequenceEnded()
        {
            if (endEvents != null)
            {
                endEvents.Invoke ();
            }
        }
    }
}

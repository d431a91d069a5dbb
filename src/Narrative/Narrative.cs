/*
 * Types for in-game dialogue: character and mood IDs, an avatar that talks and changes mood, a
 * provider that runs a script asset or sequence string with an optional end callback, and a
 * delegate told when a sequence ends.
 */
namespace Narrative
{
	using System;
	using UnityEngine;

	public enum CharacterID
	{
		Invalid = -1,
		Off,
		Danny,
		Kurt,
		Andy,
		Monique,
		Mike,
		Boss,
		Custom_1,
		Custom_2,
		Custom_3,
		/// <summary>
		/// Last is 10, one past Custom_3, so it counts the members from Off upward; Invalid sits at
		/// -1.
		/// </summary>
		Last
	}

	public interface IInGameNarrativeAvatar
	{
		bool SetTransform(Transform transform);
		Transform GetTransform();
		Animator GetAnimator();
		Vector3 GetPosition();
		CharacterID ID();
		/// <summary>
		/// additionalTime defaults to 0 and callOnEnd to null, so callers may pass only the text.
		/// </summary>
		void Talk(string textToSay, float additionalTime = 0.0f, Action callOnEnd = null);
		void TalkMuted(string textToSay, float additionalTime = 0.0f, Action callOnEnd_ = null);
		void ChangeMood(Mood mood);
	}


	public interface IInGameNarrativeProvider
	{
		NarrativeProviderType GetProviderType();

		bool HasEnded();

		void Execute(TextAsset script, Action callOnEnd = null);
		void Execute(string sequence, Action callOnEnd = null);

		IInGameNarrativeAvatar AvatarForID(CharacterID id);

		NarrativeAction CurrentAction();
	}
	

	public interface IInGameNarrativeProviderDelegate
	{
		void OnSequenceEnded();
	}

	[Serializable]
	public enum Mood
	{
		Invalid = -1,
		Neutral,
		Sarcasm,
		Fun,
		Happy,
		Anger,
		Sad,
		Doubt,
		Aroused,
		Astonished,
		Last
	}

	public enum NarrativeActionType
	{
		Move,
		Talk,
		Look
	}

	public enum NarrativeProviderType
	{
		InGame,
		WorldUI,
		UI
	}
}

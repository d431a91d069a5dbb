using UnityEngine;
using System.Text;

using UnityEngine.Events;

/// <summary>
/// Displays text by slinging together words, as if someone were typing them, with a pause in between.
/// </summary>
public class TypewriterWordEffect : MonoBehaviour {
    /// <summary>
    /// Invoked each time a new word is shown.
    /// </summary>
    public UnityEvent wordShownEvent;
    public UnityEvent finishEvent;


	public UILabel label;

	protected int currentWordIndex;
	protected StringBuilder stringBuilder;
	protected float nextWordTime;
	protected string initialText = string.Empty;
	protected string[] words = new string[0];

	/// <summary>
	/// How long to wait before showing the next word.
	/// </summary>
	public float secondsBetweenWords = 0.4f;

	/// <summary>
	/// Captures the label's authored text and blanks it; words are split on whitespace, so runs of
	/// spaces give empty words.
	/// </summary>
	public void Start()
	{
		if(label == null) {
			return;
		}

		initialText = label.text;
		words = initialText.Split ();
		label.text = string.Empty;
		currentWordIndex = 0;
		stringBuilder = new StringBuilder(words.Length);
		// Unscaled time lets the reveal run while the game is paused, and the first word appears
		// on the first Update.
		nextWordTime = Time.unscaledTime;
	}

	void Update()
	{
		if(Time.unscaledTime >= nextWordTime)
		{
			nextWordTime = Time.unscaledTime + secondsBetweenWords;
			if(label != null) {
				if (currentWordIndex < words.Length) {
					stringBuilder.Append(words[currentWordIndex]);
					// No trailing space after the last word.
					if(currentWordIndex != words.Length - 1) {
						stringBuilder.Append(' ');
					}
					label.text = stringBuilder.ToString();

					//	Increment for the next time
					++currentWordIndex;

					// Call the event function
					wordShownEvent.Invoke ();
				}
			} else {
				// A missing label stops the effect without raising finishEvent.
				enabled = false;
			}
		}

		// Check if we've reached the end of the piece of text, and call the finish event
		if (currentWordIndex >= words.Length) {
			finishEvent.Invoke ();
			enabled = false;
		}
	}
}

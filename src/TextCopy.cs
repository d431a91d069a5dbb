/*
 * Copies text, font size and colour from one UI Text to another, only when both are set.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextCopy : MonoBehaviour
{
    public Text sourceText;
    public Text targetText;

    public void CopyText()
    {
        if (sourceText != null && targetText != null)
        {
            targetText.text = sourceText.text;
            targetText.fontSize = sourceText.fontSize;
            targetText.color = sourceText.color;
        }
    }
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A pooled floating text, shown by <see cref="ContextualMessageSystem"/>: a text or a number
/// coloured by its mood, at a position or following an object, that hides itself after its
/// seconds and goes back to its pool.
/// </summary>
public class ContextualMessage : MonoBehaviour
{
    [SerializeField]
    protected Text label;
    [SerializeField]
    protected Color normalColor = Color.white;
    [SerializeField]
    protected Color goodColor = Color.green;
    [SerializeField]
    protected Color badColor = Color.red;

    /// <summary>
    /// The pool this message returns to when it ends; without one it goes to the system's.
    /// </summary>
    public IEntityPool<ContextualMessage> pool;

    protected Transform objectToFollow;
    /// <summary>
    /// World position, or the offset from the followed object.
    /// </summary>
    protected Vector3 offset;
    protected int currentValue;
    protected float showTime;
    protected float hideTime;
    protected bool showing;

    /// <summary>
    /// Shows the text at a world position (the offset from the followed object, once one is set)
    /// after delay seconds, for the given seconds.
    /// </summary>
    public void ShowMessage(string text, float seconds, MessageMood mood, Vector3 position, float delay)
    {
        ShowMessage(text, seconds, mood, delay);
        offset = position;
        transform.position = position;
    }

    /// <summary>
    /// Shows the text where the message is, after delay seconds, for the given seconds.
    /// </summary>
    public void ShowMessage(string text, float seconds, MessageMood mood, float delay)
    {
        objectToFollow = null;
        offset = Vector3.zero;
        currentValue = 0;
        if (label == null)
        {
            label = GetComponentInChildren<Text>(true);
        }
        if (label != null)
        {
            label.text = text;
            label.color = mood == MessageMood.Good ? goodColor : (mood == MessageMood.Bad ? badColor : normalColor);
            label.enabled = delay <= 0;
        }
        showTime = Time.time + delay;
        hideTime = showTime + seconds;
        showing = true;
    }

    /// <summary>
    /// Shows a number, with its sign when showSign is set (gains read "+5"); the number is kept
    /// for <see cref="GetCurrentValue"/>.
    /// </summary>
    public void ShowNumber(int amount, bool showSign, float seconds, MessageMood mood, Vector3 position, float delay)
    {
        string text = StringUtils.IntToString(amount);
        if (showSign && amount > 0)
        {
            text = "+" + text;
        }
        ShowMessage(text, seconds, mood, position, delay);
        currentValue = amount;
    }

    /// <summary>
    /// Shows the name of a picked item.
    /// </summary>
    public void ShowMessageForItem(PickableItem item, float seconds, MessageMood mood, Vector3 position, float delay)
    {
        ShowMessage(item != null ? Localization.Get(item.GetMessageName()) : string.Empty, seconds, mood, position, delay);
    }

    /// <summary>
    /// Follows the object, at the position given to the show call as offset; null stops.
    /// </summary>
    public void SetObjectToFollow(Transform target)
    {
        objectToFollow = target;
        Follow();
    }

    /// <summary>
    /// The number shown while the message is up, else 0.
    /// </summary>
    public int GetCurrentValue()
    {
        return showing ? currentValue : 0;
    }

    protected void LateUpdate()
    {
        if (!showing)
        {
            return;
        }

        if (label != null && !label.enabled && Time.time >= showTime)
        {
            label.enabled = true;
        }

        if (Time.time >= hideTime)
        {
            End();
            return;
        }
        Follow();
    }

    protected void Follow()
    {
        if (objectToFollow != null)
        {
            transform.position = objectToFollow.position + offset;
        }
    }

    protected void End()
    {
        showing = false;
        currentValue = 0;
        objectToFollow = null;
        if (pool != null)
        {
            pool.Destroy(this);
        }
        else
        {
            ContextualMessageSystem.MessageEnded(this);
        }
    }
}

using System;
using UnityEngine;

/// <summary>
/// A news banner: shows a headline for some seconds, then reports that it is hidden.
/// </summary>
public class BreakingNewsUI : MonoBehaviour
{
    [SerializeField]
    protected UILabel newsLabel;
    [SerializeField]
    protected float secondsShown = 5f;

    protected Action<BreakingNewsUI> onHidden;
    protected float hideTime = -1f;

    /// <summary>
    /// Shows the text; onHidden is called with this banner once it has been shown its seconds.
    /// </summary>
    public void ShowNews(string text, Action<BreakingNewsUI> onHidden_)
    {
        if (newsLabel != null)
        {
            newsLabel.text = text;
        }
        onHidden = onHidden_;
        hideTime = Time.unscaledTime + secondsShown;
        gameObject.SetActive(true);
    }

    void Update()
    {
        if (hideTime < 0f || Time.unscaledTime < hideTime)
        {
            return;
        }

        hideTime = -1f;
        Action<BreakingNewsUI> callback = onHidden;
        onHidden = null;
        if (callback != null)
        {
            callback(this);
        }
    }
}

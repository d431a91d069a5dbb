// Stand-in for NGUI (UILabel): keeps its text and font size; renders nothing.
using UnityEngine;

public class UILabel : UIWidget
{
    [SerializeField] protected string mText = "";
    [SerializeField] protected int mFontSize = 16;

    public string text
    {
        get { return mText; }
        set { mText = value ?? ""; MarkAsChanged(); }
    }

    public int fontSize
    {
        get { return mFontSize; }
        set { mFontSize = value; MarkAsChanged(); }
    }
}

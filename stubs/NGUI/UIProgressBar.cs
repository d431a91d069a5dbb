// Stand-in for NGUI (UIProgressBar, UISlider): keeps a 0..1 value, optionally in steps, and notifies onChange.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
    public enum FillDirection
    {
        LeftToRight,
        RightToLeft,
        BottomToTop,
        TopToBottom,
    }

    public UIWidget foregroundWidget;
    public UIWidget backgroundWidget;
    public FillDirection fillDirection = FillDirection.LeftToRight;
    /// <summary>Number of allowed values, the ends included; 0 or 1 for any value.</summary>
    public int numberOfSteps;
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] protected float mValue = 1f;

    /// <summary>The value, snapped to the nearest step when numberOfSteps is over 1.</summary>
    public float value
    {
        get
        {
            if (numberOfSteps > 1)
                return Mathf.RoundToInt(mValue * (numberOfSteps - 1)) / (float)(numberOfSteps - 1);
            return mValue;
        }
        set { Set(value, true); }
    }

    /// <summary>Sets the value clamped to 0..1; onChange runs when notify is set and the value seen changed.</summary>
    public void Set(float val, bool notify)
    {
        val = Mathf.Clamp01(val);
        if (mValue == val)
            return;
        float before = value;
        mValue = val;
        if (notify && before != value)
            EventDelegate.Execute(onChange);
    }
}

public class UISlider : UIProgressBar
{
}

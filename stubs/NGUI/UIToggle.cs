// Stand-in for NGUI (UIToggle): an on/off value that a click flips, notifying onChange.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] protected bool mIsActive;

    public bool value
    {
        get { return mIsActive; }
        set
        {
            if (mIsActive == value)
                return;
            mIsActive = value;
            EventDelegate.Execute(onChange);
        }
    }

    protected void OnClick()
    {
        if (enabled)
            value = !value;
    }
}

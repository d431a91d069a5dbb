// Stand-in for NGUI (UIButtonColor, UIButton): keeps the button's visual state (changes no colours); a click runs
// the button's onClick callbacks.
using System.Collections.Generic;
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
    public enum State
    {
        Normal,
        Hover,
        Pressed,
        Disabled,
    }

    protected State mState = State.Normal;

    public virtual void SetState(State state, bool instant)
    {
        mState = state;
    }
}

public class UIButton : UIButtonColor
{
    public List<EventDelegate> onClick = new List<EventDelegate>();

    protected virtual void OnClick()
    {
        if (enabled)
            EventDelegate.Execute(onClick);
    }
}

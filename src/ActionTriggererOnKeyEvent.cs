/*
 * Each frame, acts once if any enabled key phase matches the chosen key: pressed this frame, held
 * down, or released this frame.
 */
using UnityEngine;

public class ActionTriggererOnKeyEvent : ActionTriggerer
{
    public bool onKeyDown = false;
    public bool onKey = false;
    public bool onKeyUp = true;
    public KeyCode key;
    public IAction action;

	void Update ()
    {
        bool shouldAct = (onKeyDown && Input.GetKeyDown(key)) || (onKey && Input.GetKey(key)) || (onKeyUp && Input.GetKeyUp(key));

        if(shouldAct)
        {
            Act();
        }
	}
}

/*
 * Turns its subject to face left or right, either by a fixed direction or toward another
 * character, then keeps the action running until an optional delay passes. ParseAttributes reads
 * the direction from token 2 and an optional duration from token 3. Execute sets the Y rotation to
 * 0 or 180 from the sign of the horizontal offset, makes the duration an absolute game-time
 * deadline and enables the component so Update can stop polling once the deadline passes.
 */
using UnityEngine;

using System;
using System.Globalization;

[System.Serializable]
public class CS_LookAt : CS_Action
{
    protected Vector3 offset;
    protected Transform target;
    /// <summary>
    /// Holds the parsed duration until Execute adds the current time to it; MaxValue keeps an
    /// unparsed action from ever reaching its deadline.
    /// </summary>
    protected float timeToMarkAsEnded = float.MaxValue;

    public override bool hasEnded {
        get {
            // The getter depends only on the deadline; the setter just forwards to the base class.
            return (timeToMarkAsEnded <= InGameTime.time);
        }
        set {
            base.hasEnded = value;
        }
    }

    protected override void ParseAttributes( string[] tokens)
    {
        int count = tokens.Length;

        if (count < 3)
        {
            return;
        }
        // With no token 3 the duration is 0, so the action ends as soon as it runs; float.Parse
        // throws on text that is not a number.
        if (count >= 4) { 
			timeToMarkAsEnded = float.Parse (tokens [3], CultureInfo.InvariantCulture.NumberFormat);
		} else {
			timeToMarkAsEnded = 0;
		}
        string direction = tokens[2].Trim().ToUpper();
        switch (direction)
        {
            case "LEFT":
                offset = Vector3.left;
                break;
            case "RIGHT":
                offset = Vector3.right;
                break;
            // Any other word is a character ID; if InfoForID returns an empty info, target stays
            // null and offset stays zero, so the subject faces 0.
            default:
                CutSceneManager.PlayerConversationInfo info = cutSceneManager.InfoForID(direction);
                target = info.transform;
                break;
        }
    }

    public override void Execute()
    {
        if (subjectInfo.transform == null)
        {
            hasEnded = true;
            return;
        }
        Vector3 position = subjectInfo.transform.position;

        Vector3 euler = subjectInfo.transform.eulerAngles;

        // The offset is taken from current positions: a subject at x=2 and a target at x=-1 give
        // offset.x=-3, so yaw becomes 180.
        if (target != null)
        {
            offset = target.position - position;
        }

        // Only the sign of x counts; zero or positive faces 0.
        if (offset.x < 0)
        {
            euler.y = 180;
        }
        else
        {
            euler.y = 0;
        }
        subjectInfo.transform.eulerAngles = euler;
        timeToMarkAsEnded += InGameTime.time;
        hasEnded = false;
        enabled = true;
    }

    void Update () {
		if(hasEnded)
        {
            hasEnded = true;
            enabled = false;
            return;
        }      
    }

    public override void Cancel()
    {
        hasEnded = true;
        enabled = false;
    }

}

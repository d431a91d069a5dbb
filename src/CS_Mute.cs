/*
 * Holds the Animator bool B_Mute on for its subject for a parsed duration, and can clear it again
 * at the end. ParseAttributes reads the duration from token 2, and any fourth token turns on
 * restoring. Execute makes the duration an absolute deadline, sets hasEnded to false (which raises
 * the bool) and enables Update, which sets hasEnded to true once the deadline passes.
 */
using UnityEngine;

using System;
using System.Globalization;

[System.Serializable]
public class CS_Mute : CS_Action
{
    public static int hashed_B_Mute = Animator.StringToHash("B_Mute");

    protected bool shouldRestore;
    protected float timeToMarkAsEnded = float.MaxValue;

    public override bool hasEnded
    {
        get
        {
            return (timeToMarkAsEnded <= InGameTime.time);
        }
        // Setting false always raises B_Mute; setting true clears it only when shouldRestore is
        // set, otherwise the subject stays muted after the action ends.
        set
        {
            if (subjectInfo.animator != null)
            {
                if (!value)
                {
                    subjectInfo.animator.SetBool(hashed_B_Mute, !value);
                }
                else if (shouldRestore)
                {
                    subjectInfo.animator.SetBool(hashed_B_Mute, !value);
                }
            }
            base.hasEnded = value;
        }
    }

    void Awake()
    {
        // Starts disabled so Update cannot read the parsed duration, not yet offset by the current
        // time, as a deadline that has already passed.
        enabled = false;        
    }

    protected override void ParseAttributes(string[] tokens)
    {
        int count = tokens.Length;

        if (count < 3)
        {
            return;
        }

        // Token 2 is required once there are three tokens; float.Parse throws on text that is not
        // a number.
        timeToMarkAsEnded = float.Parse(tokens[2], CultureInfo.InvariantCulture.NumberFormat);

        // Only the presence of a fourth token matters; its content is ignored.
        shouldRestore = (count >= 4);
    }

    public override void Execute()
    {
        timeToMarkAsEnded += InGameTime.time;
        hasEnded = false;
        enabled = true;
    }

    void Update()
    {
        if (hasEnded)
        {
            hasEnded = true;
            enabled = false;
        }
    }

    public override void Cancel()
    {
        hasEnded = true;
        enabled = false;
    }

}

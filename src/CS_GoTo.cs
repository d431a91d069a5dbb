/*
 * A cutscene action that parses no attributes and ends as soon as it executes.
 */
using UnityEngine;

public class CS_GoTo : CS_Action {
    protected Vector3 targetPosition = new Vector3();

    protected override void ParseAttributes(string[] tokens)
    {
    }

    public override void Execute()
    {
        hasEnded = true;
    }
}

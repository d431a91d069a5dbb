using UnityEngine;

public class CS_GoTo : CS_Action {
    /// <summary>
    /// Ends on the base hasEnded, which always reports true.
    /// </summary>
    protected Vector3 targetPosition = new Vector3();

    protected override void ParseAttributes(string[] tokens)
    {
    }

    public override void Execute()
    {
    }
}

/*
 * Detaches the assigned object from its parent, or this component's own object when none is
 * assigned.
 */
using UnityEngine;

public class ActionUnparentObject : IAction
{
    public GameObject objectToUnparent = null;

	public override void Act()
    {
        if(objectToUnparent != null)
        {
            objectToUnparent.transform.parent = null;
        }
        else
        {
            transform.parent = null;
        }
    }
}

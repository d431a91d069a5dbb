/*
 * Acting runs every action in the array, in array order.
 */
using UnityEngine;

public class CombinedActions : IAction
{
    public IAction[] actions;

    public override void Act()
    {
        foreach(IAction action in actions)
        {
            action.Act();
        }
    }
}

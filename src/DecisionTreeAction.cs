/*
 * A leaf node whose decision is always its assigned action.
 */
using UnityEngine;

public class DecisionTreeAction : DecisionTreeNode
{
    public IAction action;

    public override IAction Decide()
    {
        return action;
    }
}

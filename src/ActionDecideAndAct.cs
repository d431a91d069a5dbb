/*
 * Acting asks the decision-tree root for an action and runs it; a null root or a null decision
 * does nothing.
 */
using UnityEngine;

public class ActionDecideAndAct : IAction
{
    public DecisionTreeNode rootNode;

    public override void Act()
    {
        if (rootNode == null)
        {
            return;
        }

        IAction action = rootNode.Decide();

        if (action != null)
        {
            action.Act();
        }
    }
}

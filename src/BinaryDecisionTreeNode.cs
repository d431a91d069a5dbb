/*
 * Decides through the true child when the condition passes and that child exists, otherwise
 * through the false child, and returns null when that child is missing.
 */
using UnityEngine;

public class BinaryDecisionTreeNode : DecisionTreeNode
{
    public ICondition condition;
    public DecisionTreeNode trueNode, falseNode;

    public override IAction Decide()
    {
        if(condition.Test() && trueNode != null)
        {
            return trueNode.Decide();
        }

        if(falseNode != null)
        {
            return falseNode.Decide();
        }

        return null;
    }
}

/*
 * Each frame, asks the root node for an action and runs it, skipping null results.
 */
using UnityEngine;

public class DecisionTreeAgent : MonoBehaviour
{
    public DecisionTreeNode rootNode;

    void Update ()
    {
        if(rootNode == null)
        {
            return;
        }

        IAction action = rootNode.Decide();

        if(action != null)
        {
            action.Act();
        }
    }
}

/*
 * Base tree node; subclasses override Decide, which here yields no action.
 */
using UnityEngine;

public class DecisionTreeNode : MonoBehaviour
{
    public virtual IAction Decide()
    {
        return null;
    }
}

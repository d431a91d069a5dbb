/*
 * Base condition whose test fails by default and whose lifecycle hooks do nothing.
 */
using UnityEngine;

public class ICondition : MonoBehaviour
{
    public virtual bool Test()
    {
        return false;
    }

    public virtual void InitializeCondition() { }

    public virtual void FinalizeCondition() { }
}

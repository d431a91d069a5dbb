/*
 * Base action component with empty act, initialize and finalize hooks.
 */
using UnityEngine;

public class IAction : MonoBehaviour
{
    public virtual void Act() { }

    public virtual void InitializeAction() { }

    public virtual void FinalizeAction() { }
}

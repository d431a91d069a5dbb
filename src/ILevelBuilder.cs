/*
 * Abstract base for components that build a level layout and report build progress.
 */
using UnityEngine;

public abstract class ILevelBuilder : MonoBehaviour
{
    public abstract void CreateLayout();
    public abstract float GetProgress();
    public abstract int RoomsInMainPath();
}

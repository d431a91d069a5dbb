// Stand-in for the Unity engine (UnityEngine.EventSystems): the UI base behaviour and the cancel handler; no events are routed.
namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public interface ICancelHandler
    {
    }
}

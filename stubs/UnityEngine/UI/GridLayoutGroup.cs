// Stand-in for the Unity engine (UnityEngine.UI.GridLayoutGroup): a plain component; children are not laid out.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class GridLayoutGroup : UIBehaviour
    {
    }
}

// Stand-in for the Unity engine (UnityEngine.Canvas): a plain component; nothing is drawn.
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
    }
}

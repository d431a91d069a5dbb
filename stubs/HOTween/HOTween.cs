// Stand-in for HOTween (Holoville.HOTween namespace): only imported by the game, so it holds nothing.
namespace Holoville.HOTween
{
    internal static class NamespaceMarker
    {
    }
}

// Stand-in for ModestTree (Zenject) (ModestTree namespace): only imported by the game, so it holds nothing.
namespace ModestTree
{
    internal static class NamespaceMarker
    {
    }
}

// Stand-in for the A* Pathfinding Project (Pathfinding namespace): only imported by the game, so it holds nothing.
namespace Pathfinding
{
    internal static class NamespaceMarker
    {
    }
}

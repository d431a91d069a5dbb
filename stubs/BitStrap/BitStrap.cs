// Stand-in for BitStrap (BitStrap namespace): only imported by the game, so it holds nothing.
namespace BitStrap
{
    internal static class NamespaceMarker
    {
    }
}

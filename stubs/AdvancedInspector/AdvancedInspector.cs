// Stand-in for Advanced Inspector (AdvancedInspector namespace): only imported by the game, so it holds nothing.
namespace AdvancedInspector
{
    internal static class NamespaceMarker
    {
    }
}

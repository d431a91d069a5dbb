// Stand-in for the Lorlania utility library (Lorlania.Utility namespace): only imported by the game, so it holds nothing.
namespace Lorlania.Utility
{
    internal static class NamespaceMarker
    {
    }
}

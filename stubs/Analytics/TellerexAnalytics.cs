// Stand-in for the TellerexAnalytics namespace: only imported by the game, so it holds nothing.
namespace TellerexAnalytics
{
    internal static class NamespaceMarker
    {
    }
}

// Stand-in for I2 Localization (I2.Loc namespace): only imported by the game, so it holds nothing.
namespace I2.Loc
{
    internal static class NamespaceMarker
    {
    }
}

// Stand-in for TheraBytes Better UI (TheraBytes.BetterUi): the inspector tooltip attribute that files importing only this namespace use.
namespace TheraBytes.BetterUi
{
    public class TooltipAttribute : System.Attribute
    {
        public readonly string tooltip;

        public TooltipAttribute(string tooltip)
        {
            this.tooltip = tooltip;
        }
    }
}

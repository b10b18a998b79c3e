// Stand-in for Unity's TooltipAttribute: the inspector's hover text for a field.
namespace UnityEngine
{
    public class TooltipAttribute : PropertyAttribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }
}

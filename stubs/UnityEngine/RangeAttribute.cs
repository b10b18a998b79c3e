// Stand-in for Unity's RangeAttribute: the inspector's slider bounds for a number.
namespace UnityEngine
{
    public class RangeAttribute : PropertyAttribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }
}

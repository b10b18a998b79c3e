// Stand-in for Unity's SpaceAttribute: a gap above a field in the inspector.
namespace UnityEngine
{
    public class SpaceAttribute : PropertyAttribute
    {
        public SpaceAttribute(float height = 8)
        {
        }
    }
}

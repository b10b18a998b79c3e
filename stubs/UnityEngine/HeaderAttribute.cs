// Stand-in for Unity's HeaderAttribute: a heading above a field in the inspector.
namespace UnityEngine
{
    public class HeaderAttribute : PropertyAttribute
    {
        public HeaderAttribute(string header)
        {
        }
    }
}

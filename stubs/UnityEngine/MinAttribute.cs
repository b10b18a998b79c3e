// Stand-in for Unity's MinAttribute: the inspector's lower bound for a number.
namespace UnityEngine
{
    public class MinAttribute : PropertyAttribute
    {
        public MinAttribute(float min)
        {
        }
    }
}

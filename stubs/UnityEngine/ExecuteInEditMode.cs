// Stand-in for Unity's ExecuteInEditMode: lets a behaviour run outside play mode.
namespace UnityEngine
{
    public class ExecuteInEditMode : System.Attribute
    {
    }
}

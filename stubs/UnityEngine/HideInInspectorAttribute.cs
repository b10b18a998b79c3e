// Stand-in for Unity's HideInInspector: keeps a field out of the inspector.
namespace UnityEngine
{
    public class HideInInspectorAttribute : System.Attribute
    {
    }
}

// Stand-in for Unity's PropertyAttribute: base of the attributes that change how a field shows in the inspector.
namespace UnityEngine
{
    public abstract class PropertyAttribute : System.Attribute
    {
    }
}

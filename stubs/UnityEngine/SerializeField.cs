// Stand-in for Unity's SerializeField: has the engine save a non-public field.
namespace UnityEngine
{
    public class SerializeField : System.Attribute
    {
    }
}

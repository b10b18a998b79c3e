// Stand-in for Odin's OdinSerializeAttribute: has Odin save a field that Unity's serializer skips.
namespace Sirenix.Serialization
{
    public class OdinSerializeAttribute : System.Attribute
    {
    }
}

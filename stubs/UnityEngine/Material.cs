// Stand-in for Unity's Material: a render material asset, drawn by nothing.
namespace UnityEngine
{
    public class Material : Object
    {
    }
}

// Stand-in for Unity's TextMesh: a text label component that shows nothing.
namespace UnityEngine
{
    public class TextMesh : Component
    {
    }
}

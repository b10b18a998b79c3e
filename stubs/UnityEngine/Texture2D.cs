// Stand-in for Unity's Texture2D: an image asset, drawn by nothing.
namespace UnityEngine
{
    public class Texture2D : Object
    {
    }
}

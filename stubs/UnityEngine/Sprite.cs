// Stand-in for Unity's Sprite: a 2D image asset, drawn by nothing.
namespace UnityEngine
{
    public class Sprite : Object
    {
    }
}

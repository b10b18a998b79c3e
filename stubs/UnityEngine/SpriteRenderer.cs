// Stand-in for Unity's SpriteRenderer: keeps its tint colour.
namespace UnityEngine
{
    public class SpriteRenderer : Component
    {
        public Color color { get; set; } = Color.white;
    }
}

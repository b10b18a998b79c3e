// Stand-in for Unity's CreateAssetMenuAttribute: the editor menu entry that creates the asset.
namespace UnityEngine
{
    public class CreateAssetMenuAttribute : System.Attribute
    {
        public string menuName { get; set; }

        public int order { get; set; }
    }
}

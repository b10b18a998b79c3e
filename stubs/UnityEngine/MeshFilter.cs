// Stand-in for Unity's MeshFilter: holds the mesh its renderer shows.
namespace UnityEngine
{
    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}

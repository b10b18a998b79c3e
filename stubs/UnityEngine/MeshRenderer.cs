// Stand-in for Unity's MeshRenderer: renders nothing; its bounds come from the mesh and the position.
namespace UnityEngine
{
    public class MeshRenderer : Component
    {
        public Material material { get; set; }

        /// <summary>
        /// World bounds of the MeshFilter's mesh vertices; empty at the position without a mesh.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                Vector3[] vertices = GetComponent<MeshFilter>()?.sharedMesh?.vertices ?? new Vector3[0];
                if (vertices.Length == 0)
                {
                    return new Bounds(transform.position, new Vector3());
                }

                Vector3 min = vertices[0];
                Vector3 max = vertices[0];
                foreach (Vector3 vertex in vertices)
                {
                    min = new Vector3(Mathf.Min(min.x, vertex.x), Mathf.Min(min.y, vertex.y), Mathf.Min(min.z, vertex.z));
                    max = new Vector3(Mathf.Max(max.x, vertex.x), Mathf.Max(max.y, vertex.y), Mathf.Max(max.z, vertex.z));
                }

                return new Bounds(transform.position + (min + max) * 0.5f, max - min);
            }
        }
    }
}

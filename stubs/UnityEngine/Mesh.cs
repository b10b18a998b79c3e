// Stand-in for Unity's Mesh: vertices and triangle indices, drawn by nothing.
namespace UnityEngine
{
    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];

        public int[] triangles { get; set; } = new int[0];
    }
}

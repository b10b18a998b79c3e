/*
 * When its object is destroyed, including in edit mode, immediately destroys the mesh held in the
 * object's MeshFilter.sharedMesh.
 */
using UnityEngine;

namespace Magic.Generator.Art
{
    [ExecuteInEditMode]
    public class AutoDestroySharedMesh : MonoBehaviour
    {
        public void OnDestroy()
        {
            DestroyImmediate(GetComponent<MeshFilter>().sharedMesh);
        }
    }
}

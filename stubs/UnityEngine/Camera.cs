// Stand-in for Unity's Camera: only the lookup of the main camera.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>
        /// The camera on the first live object tagged MainCamera, or null.
        /// </summary>
        public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();
    }
}

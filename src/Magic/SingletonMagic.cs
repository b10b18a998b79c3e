using UnityEngine;

namespace Magic
{
    /// <summary>
    /// Scene component of which one instance lives, made on demand.
    /// </summary>
    public class SingletonMagic<T> : MonoBehaviour where T : SingletonMagic<T>
    {
        protected static T _instance;

        /// <summary>
        /// Makes a game object holding T when there is no live instance.
        /// </summary>
        protected static void InstanceCheck()
        {
            if (_instance == null)
            {
                _instance = new GameObject(typeof(T).Name).AddComponent<T>();
            }
        }
    }
}

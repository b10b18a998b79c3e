using System;
using System.Collections.Generic;

namespace Magic.SceneManagement
{
    /// <summary>
    /// A room scene known to the level database, with the descriptors of that scene.
    /// </summary>
    [Serializable]
    public class Room
    {
        public string Name;
        public SceneReference scene;
        public List<SceneDescriptor> descriptors = new List<SceneDescriptor>();

        /// <summary>
        /// The scene's first descriptor of type T, or null.
        /// </summary>
        public T GetDescriptor<T>() where T : SceneDescriptor
        {
            foreach (SceneDescriptor descriptor in descriptors)
            {
                if (descriptor is T found)
                {
                    return found;
                }
            }

            return null;
        }
    }
}

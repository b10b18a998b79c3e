using System.Collections.Generic;

namespace Magic.Helpers
{
    public static class MagicUtility
    {
        /// <summary>
        /// Removes null entries, destroyed engine objects included.
        /// </summary>
        public static void RemoveNull<T>(List<T> list)
        {
            list.RemoveAll(item => item == null || (item is UnityEngine.Object obj && !obj));
        }
    }
}

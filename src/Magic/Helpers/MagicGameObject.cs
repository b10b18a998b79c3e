using System.Collections.Generic;

namespace Magic.Helpers
{
    /// <summary>
    /// List helpers written as plain loops.
    /// </summary>
    public static class MagicGameObject
    {
        /// <summary>
        /// Adds the item unless the list holds it already.
        /// </summary>
        public static void AddUniqueList<T>(this List<T> list, T item)
        {
            if (!list.ContainsCustom(item))
            {
                list.Add(item);
            }
        }

        public static bool ContainsCustom<T>(this List<T> list, T item)
        {
            EqualityComparer<T> comparer = EqualityComparer<T>.Default;
            for (int i = 0; i < list.Count; i++)
            {
                if (comparer.Equals(list[i], item))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The first item, or the default value when the list is empty.
        /// </summary>
        public static T FirstCustom<T>(this List<T> list)
        {
            return list.Count > 0 ? list[0] : default;
        }
    }
}

// Stand-in for Unity's UnityEngine.Object: a named engine object that counts as null once destroyed.
namespace UnityEngine
{
    /// <summary>
    /// Base of every engine object; a destroyed object compares equal to null, as in Unity.
    /// </summary>
    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        public static implicit operator bool(Object obj)
        {
            return !ReferenceEquals(obj, null) && !obj.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            return ReferenceEquals(b, null) ? !a : ReferenceEquals(a, null) && !b;
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object obj ? this == obj : ReferenceEquals(other, null) && !this;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Clones the game object with its components and children, placed at position.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject clone = original.Clone(null);
            clone.transform.position = position;
            return clone;
        }

        /// <summary>
        /// Destroys at once; a game object takes its components and children with it.
        /// </summary>
        public static void DestroyImmediate(Object obj)
        {
            if (obj)
            {
                obj.OnDestroyImmediate();
                obj.destroyed = true;
            }
        }

        internal virtual void OnDestroyImmediate()
        {
        }
    }
}

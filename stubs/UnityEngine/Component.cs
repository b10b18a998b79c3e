// Stand-in for Unity's Component: a part attached to a game object.
namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public string tag
        {
            get => gameObject.tag;
            set => gameObject.tag = value;
        }

        public T GetComponent<T>() where T : class
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>() where T : class
        {
            return gameObject.GetComponentInChildren<T>();
        }

        internal Component CloneFor(GameObject owner)
        {
            // This is a shallow copy, so the clone shares lists and referenced objects with the
            // original, unlike Unity, whose Instantiate copies serialized values.
            Component clone = (Component)MemberwiseClone();
            clone.gameObject = owner;
            return clone;
        }

        internal override void OnDestroyImmediate()
        {
            Lifecycle.Call(this, "OnDestroy");
        }
    }
}

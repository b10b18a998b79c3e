// Stand-in for Unity's GameObject: a scene object holding components; every live one is known.
using System.Collections.Generic;

namespace UnityEngine
{
    public class GameObject : Object
    {
        private static readonly List<GameObject> liveObjects = new List<GameObject>();

        private readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            liveObjects.Add(this);
        }

        public Transform transform { get; }

        public string tag { get; set; } = "Untagged";

        public bool activeSelf { get; private set; } = true;

        /// <summary>
        /// Adds the component, fills its serialized fields, then calls Awake and OnEnable.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            T component = System.Activator.CreateInstance<T>();
            component.gameObject = this;
            Lifecycle.FillSerializedFields(component, 0);
            Attach(component);
            return component;
        }

        private void Attach(Component component)
        {
            components.Add(component);
            // Awake runs even when the object is inactive, unlike Unity, which waits until the
            // object is activated.
            Lifecycle.Call(component, "Awake");
            if (activeSelf)
            {
                Lifecycle.Call(component, "OnEnable");
            }

            if (component is MonoBehaviour behaviour)
            {
                MonoBehaviour.AwaitStart(behaviour);
            }
        }

        public T GetComponent<T>() where T : class
        {
            foreach (Component component in components)
            {
                if (component is T found && component)
                {
                    return found;
                }
            }

            return null;
        }

        public T GetComponentInChildren<T>() where T : class
        {
            T found = GetComponent<T>();
            for (int i = 0; found == null && i < transform.children.Count; i++)
            {
                found = transform.children[i].gameObject.GetComponentInChildren<T>();
            }

            return found;
        }

        /// <summary>
        /// Turning an inactive object on calls OnEnable on its components.
        /// </summary>
        public void SetActive(bool value)
        {
            bool wasActive = activeSelf;
            activeSelf = value;
            // Only turning an object on sends a message here: deactivating calls no OnDisable, and
            // children get no OnEnable, unlike Unity.
            if (value && !wasActive)
            {
                foreach (Component component in components.ToArray())
                {
                    Lifecycle.Call(component, "OnEnable");
                }
            }
        }

        public static GameObject Find(string name)
        {
            return liveObjects.Find(go => go.name == name && go.activeSelf);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            // A tag that is not defined gives null here, unlike Unity, which throws.
            return liveObjects.Find(go => go.tag == tag && go.activeSelf);
        }

        internal GameObject Clone(Transform parent)
        {
            // Each copied child also gets "(Clone)" added to its name, unlike Unity, which renames
            // only the root.
            GameObject clone = new GameObject(name + "(Clone)") { tag = tag, activeSelf = activeSelf };
            clone.transform.SetParent(parent, false);
            clone.transform.localPosition = transform.localPosition;
            foreach (Component component in components)
            {
                if (component != transform)
                {
                    clone.Attach(component.CloneFor(clone));
                }
            }

            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.Clone(clone.transform);
            }

            return clone;
        }

        internal override void OnDestroyImmediate()
        {
            foreach (Transform child in transform.children.ToArray())
            {
                DestroyImmediate(child.gameObject);
            }

            foreach (Component component in components)
            {
                Lifecycle.Call(component, "OnDestroy");
            }

            foreach (Component component in components)
            {
                component.destroyed = true;
            }

            transform.SetParent(null, true);
            liveObjects.Remove(this);
        }
    }
}

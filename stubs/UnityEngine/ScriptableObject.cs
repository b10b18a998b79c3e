// Stand-in for Unity's ScriptableObject: a data asset, created in code as Unity would load it.
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        /// <summary>
        /// Makes the asset with its serialized fields filled, then calls Awake and OnEnable.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T instance = System.Activator.CreateInstance<T>();
            instance.name = typeof(T).Name;
            Lifecycle.FillSerializedFields(instance, 0);
            Lifecycle.Call(instance, "Awake");
            Lifecycle.Call(instance, "OnEnable");
            return instance;
        }

        internal override void OnDestroyImmediate()
        {
            Lifecycle.Call(this, "OnDestroy");
        }
    }
}

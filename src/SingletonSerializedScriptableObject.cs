using Sirenix.OdinInspector;

/// <summary>
/// Odin-serialized asset of which the project uses one instance, reached through Instance.
/// </summary>
public class SingletonSerializedScriptableObject<T> : SerializedScriptableObject where T : SingletonSerializedScriptableObject<T>
{
    private static T instance;

    /// <summary>
    /// The one instance: the first one awoken, else one made on first use.
    /// </summary>
    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = CreateInstance<T>();
            }

            return instance;
        }
    }

    /// <summary>
    /// Registers this asset as the instance unless a live one is already registered.
    /// </summary>
    public virtual void Awake()
    {
        if (instance == null)
        {
            instance = (T)this;
        }
    }
}

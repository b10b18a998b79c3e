using UnityEngine;

/// <summary>
/// Asset of which the project uses one instance, reached through Instance.
/// </summary>
public class SingletonScriptableObject<T> : ScriptableObject where T : SingletonScriptableObject<T>
{
    private static T instance;

    /// <summary>
    /// The one instance, made on first use and made again once destroyed.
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
}

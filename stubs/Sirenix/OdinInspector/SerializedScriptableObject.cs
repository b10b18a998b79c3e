// Stand-in for Odin's SerializedScriptableObject: a ScriptableObject whose extra fields Odin would save.
using UnityEngine;

namespace Sirenix.OdinInspector
{
    public class SerializedScriptableObject : ScriptableObject
    {
    }
}

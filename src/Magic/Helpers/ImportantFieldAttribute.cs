using UnityEngine;

namespace Magic.Helpers
{
    /// <summary>
    /// Marks a field that must be filled for the asset to work.
    /// </summary>
    public class ImportantFieldAttribute : PropertyAttribute
    {
    }
}

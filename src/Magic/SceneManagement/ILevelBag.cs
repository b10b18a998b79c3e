using System.Collections.Generic;

namespace Magic.SceneManagement
{
    /// <summary>
    /// Something that lists the scenes a level needs loaded.
    /// </summary>
    public interface ILevelBag
    {
        /// <summary>
        /// Invalid entries are skipped and, when issues is given, reported into it.
        /// </summary>
        ICollection<SceneReference> GetScenesReferences(List<object> issues = null);
    }
}

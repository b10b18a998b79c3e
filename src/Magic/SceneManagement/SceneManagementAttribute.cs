using System;

namespace Magic.SceneManagement
{
    /// <summary>
    /// Note left on a member by the scene management work.
    /// </summary>
    public class SceneManagementAttribute : Attribute
    {
        public SceneManagementAttribute(string note)
        {
        }
    }
}

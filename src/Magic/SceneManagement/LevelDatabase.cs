using System.Collections.Generic;

namespace Magic.SceneManagement
{
    /// <summary>
    /// Asset listing every room scene of the game, found by scene guid.
    /// </summary>
    public class LevelDatabase : SingletonScriptableObject<LevelDatabase>
    {
        public List<Room> rooms = new List<Room>();

        /// <summary>
        /// The room whose scene has that guid, or null.
        /// </summary>
        public static Room GetRoom(string sceneGuid)
        {
            return Instance.rooms.Find(room => room.scene != null && room.scene.AssetGUID == sceneGuid);
        }

        public static T GetDescriptor<T>(string sceneGuid) where T : SceneDescriptor
        {
            return GetRoom(sceneGuid)?.GetDescriptor<T>();
        }
    }
}

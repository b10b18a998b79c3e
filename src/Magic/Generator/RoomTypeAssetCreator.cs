/*
 * Singleton holding editor state for room type descriptors: a target folder, a name for the next
 * asset, the last one created and a list of all.
 */
namespace Magic.Generator
{
    using Sirenix.Serialization;
    using System.Collections.Generic;
    using Sirenix.OdinInspector;
    using Logger = Logger.Logger;

    public class RoomTypeAssetCreator : SingletonScriptableObject<RoomTypeAssetCreator>
    {
        public string folder;
        public string newName;
        public RoomTypeDescriptor lastCreated;
        public List<RoomTypeDescriptor> allDescriptors = new List<RoomTypeDescriptor>();
    }
}

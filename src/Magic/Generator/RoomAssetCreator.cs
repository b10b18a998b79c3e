/*
 * Singleton holding settings for room descriptors: folder, name, default room prefab, the last one
 * created, the full list, and room variant labels.
 */
namespace Magic.Generator
{
    using System.Collections.Generic;
    using UnityEngine;
    using Logger = Magic.Logger.Logger;

    public class RoomAssetCreator : SingletonScriptableObject<RoomAssetCreator>
    {
        public string folder;
        public string newName;
        public GameObject defaultRoomPrefab;
        [Space(15)]public RoomDescriptor lastCreated;
        public List<RoomDescriptor> allDescriptors = new List<RoomDescriptor>();
        public string[] roomVariantLabels = new string[0];
    }
}

/*
 * Singleton holding editor state for level generation descriptors: a target folder, a name for the
 * next asset, the last one created and a list of all.
 */
using Sirenix.Serialization;
using System.Collections.Generic;
using Logger = Magic.Logger.Logger;

namespace Magic.Generator
{
    public class LevelDescriptorAssetCreator : SingletonScriptableObject<LevelDescriptorAssetCreator>
    {
        public string levelDescriptorsFolder;
        public string newLevelDescName;
        public LevelGenerationDescriptor lastCreated;

        public List<LevelGenerationDescriptor> allDescriptors = new List<LevelGenerationDescriptor>();
    }
}

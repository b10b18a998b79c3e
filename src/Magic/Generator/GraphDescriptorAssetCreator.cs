/*
 * Singleton holding editor state for graph descriptors: a target folder, a name for the next
 * asset, the last one created and a list of all.
 */
using Sirenix.Serialization;
using System.Collections.Generic;
using Logger = Magic.Logger.Logger;

namespace Magic.Generator
{
    public class GraphDescriptorAssetCreator : SingletonScriptableObject<GraphDescriptorAssetCreator>
    {
        public string graphDescriptorsFolder;
        public string newGraphDescName;
        public GraphDescriptor lastCreated;

        public List<GraphDescriptor> allDescriptors = new List<GraphDescriptor>();
    }
}

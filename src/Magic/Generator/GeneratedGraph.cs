/*
 * Asset keeping a generator graph, which Odin serializes while Unity does not (NonSerialized),
 * together with an iteration count and seed in AdditionnalData.
 */
using Sirenix.Serialization;
using Sirenix.OdinInspector;
using Magic.Packages.MagicLoading.Runtime.Loading;

namespace Magic.Generator
{
    public class GeneratedGraph : SerializedScriptableObject, ILevelGenerator
    {
        [OdinSerialize]
        [System.NonSerialized]
        public GraphGenerator.Graph graph;
        public AdditionnalData additionnalData;

        [System.Serializable]
        public class AdditionnalData
        {
            public int totalIteration = 0;
            public int seed = 0;
        }
    }
}

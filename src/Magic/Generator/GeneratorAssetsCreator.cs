/*
 * Singleton asset that gathers the six creator singletons into fields of one object.
 */
namespace Magic.Generator
{
    public class GeneratorAssetsCreator : SingletonScriptableObject<GeneratorAssetsCreator>
    {
        public NodesCreator nodesCreator;
        public RulesCreator rulesCreator;
        public GraphDescriptorAssetCreator graphDescriptorAssetCreator;
        public RoomAssetCreator roomAssetCreator;
        public RoomTypeAssetCreator roomTypeAssetCreator;
        public LevelDescriptorAssetCreator levelDescriptorAssetCreator;

        /// <summary>
        /// Each time the asset is enabled, these fields are refilled from each creator's Instance,
        /// so anything assigned to them by hand is replaced.
        /// </summary>
        public void OnEnable()
        {
            nodesCreator = NodesCreator.Instance;
            rulesCreator = RulesCreator.Instance;
            graphDescriptorAssetCreator = GraphDescriptorAssetCreator.Instance;
            levelDescriptorAssetCreator = LevelDescriptorAssetCreator.Instance;
            roomAssetCreator = RoomAssetCreator.Instance;
            roomTypeAssetCreator = RoomTypeAssetCreator.Instance;
        }
    }
}

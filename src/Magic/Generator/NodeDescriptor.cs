/*
 * Asset describing one node type: its link limit, flags, preview color and room category.
 */
using Magic.Packages.MagicLoading.Runtime.Loading;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Serialization;

namespace Magic.Generator
{
    [CreateAssetMenu(menuName = "Magic/Generator/Create NodeDescriptor", order = 1000)]
    public class NodeDescriptor : SerializedScriptableObject, ILevelGenerator
    {

        /// <summary>
        /// AvailableLinksCount subtracts the current links from this, and CleanNodeList drops nodes
        /// that reach it.
        /// </summary>
        public int maxPossibleLinks;
        public bool noCorridorFix;
        public bool isFinish;
        public bool isStart;
        public bool isSecret;
        public Color color;
        /// <summary>
        /// FormerlySerializedAs lets data stored under roomType load into this field.
        /// </summary>
        [FormerlySerializedAs("roomType"),RoomCategories] public int roomCategory = RoomCategories.None;
    }
}

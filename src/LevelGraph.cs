/*
 * Stores an authored level graph as node data and defines the node kinds that generation resolves
 * into a final graph. Nodes refer to one another by guid through lists of port entries, so
 * processing rewires those guid links instead of object references. Condition nodes and
 * random-input nodes splice themselves out by pointing their neighbours at each other. A
 * random-select node instead adds a level node to the final graph. Copy gives every node fresh
 * port objects, so rewiring a copy leaves the original's ports untouched. Level nodes and grid
 * nodes report themselves as final and expose the level nodes they contain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Generator;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

public class LevelGraph : SerializedScriptableObject, ILevelGenerator
{
    /// <summary>
    /// Maps a condition to a forced result, in the same shape as the overrides that condition nodes
    /// receive during processing.
    /// </summary>
    public Dictionary<GraphCondition, bool> conditionOverride;

    [HideInInspector]
    public List<StickyNoteData> noteData;

    /// <summary>
    /// Odin serializes this field instead of Unity, which allows abstract node types to be stored
    /// polymorphically. It is hidden from the default inspector.
    /// </summary>
    [NonSerialized, OdinSerialize, HideInInspector]
    public NodeData startNodeData;

    [NonSerialized, OdinSerialize, HideInInspector]
    public List<NodeData> nodes;

    [Serializable]
    public abstract class NodeData
    {
        /// <summary>
        /// Node position in the graph editor. It is copied with the node but plays no part in
        /// processing.
        /// </summary>
        public Vector2 position;

        /// <summary>
        /// Each entry names a linked node by guid. Several entries can point at the same guid and
        /// be told apart by cellIndex when the link involves a grid cell.
        /// </summary>
        public List<IndexedPortData> nextNodes = new();
        public List<IndexedPortData> previousNodes = new();

        public string guid;
        public bool isStart;

        public abstract NodeData Copy();
        public abstract string GetName();
        /// <summary>
        /// Receives every node keyed by guid and edits their port entries in place. The base
        /// version does nothing, which suits level and grid nodes that need no resolving.
        /// </summary>
        public virtual void ProcessNodeLogic(Dictionary<string, NodeData> otherNodesDico, System.Random currentRandom, Dictionary<GraphCondition, bool> conditionOverrides, LevelGenerator.FinalLevelGraph finalLevelGraph)
        {
            return;
        }

        /// <summary>
        /// The base version returns null. Only level nodes and grid nodes override it to list the
        /// level nodes they hold.
        /// </summary>
        public virtual List<LevelNodeData> GetLevelNodes()
        {
            return null;
        }

        public virtual bool IsFinalNode()
        {
            return false;
        }

        /// <summary>
        /// Copies the guid, the position and fresh port objects with the same fields. The ports are
        /// appended, so the target should start with empty lists, as a newly constructed node does.
        /// </summary>
        protected void DeepCopyNodeDataTo(NodeData otherNodeData)
        {
            otherNodeData.guid = guid;
            otherNodeData.position = position;

            foreach (var item in nextNodes)
            {
                var portData = new IndexedPortData
                {
                    index = item.index,
                    cellIndex = item.cellIndex,
                    isCellPort = item.isCellPort,
                    isLinkedNodeCell = item.isLinkedNodeCell,
                    linkedNodeGuid = item.linkedNodeGuid,
                };

                otherNodeData.nextNodes.Add(portData);
            }

            foreach (var item in previousNodes)
            {
                var portData = new IndexedPortData
                {
                    index = item.index,
                    cellIndex = item.cellIndex,
                    isCellPort = item.isCellPort,
                    isLinkedNodeCell = item.isLinkedNodeCell,
                    linkedNodeGuid = item.linkedNodeGuid,
                };

                otherNodeData.previousNodes.Add(portData);
            }
        }

        [Serializable]
        public class IndexedPortData
        {
            public int index;
            public bool isCellPort;
            public bool isLinkedNodeCell;
            public Vector2Int cellIndex;
            public string linkedNodeGuid;
        }
    }

    [Serializable]
    public class LevelNodeData : NodeData
    {
        public NodeDescriptor nodeDescriptor;
        /// <summary>
        /// Pairs of category spawn-rate values. Copies get their own list, so editing one node's
        /// list does not affect the other.
        /// </summary>
        public List<(int, int)> categorySpawnRatesData;

        //Transient, do not seriliaze this field anywhere
        //so it will retun to its default value (-1) every recompile
        //Seems to work even when entering playmode.
        [NonSerialized, RoomCategories]
        public int roomCategory = RoomCategories.None;

        /// <summary>
        /// The descriptor is shared by reference. Only the spawn-rate list and the port entries are
        /// duplicated.
        /// </summary>
        public override NodeData Copy()
        {
            LevelNodeData copy = new()
            {
                nodeDescriptor = nodeDescriptor,
            };
            if (categorySpawnRatesData != null)
                copy.categorySpawnRatesData = new List<(int, int)>(categorySpawnRatesData);
            DeepCopyNodeDataTo(copy);

            return copy;
        }

        /// <summary>
        /// A level node stands for a single room slot, so its list holds just the node itself.
        /// </summary>
        public override List<LevelNodeData> GetLevelNodes()
        {
            List<LevelNodeData> nodes = new();
            nodes.Add(this);

            return nodes;
        }

        public override bool IsFinalNode()
        {
            return true;
        }

        public override string GetName()
        {
            return nodeDescriptor.name;
        }
    }

    [Serializable]
    public class ConditionNodeData : NodeData
    {
        public GraphCondition condition;
        public string trueOutputGuid;
        public string falseOutputGuid;

        public override NodeData Copy()
        {
            ConditionNodeData copy = new ConditionNodeData
            {
                trueOutputGuid = trueOutputGuid,
                falseOutputGuid = falseOutputGuid,
                condition = condition,
            };
            DeepCopyNodeDataTo(copy);

            return copy;
        }

        public override void ProcessNodeLogic(Dictionary<string, NodeData> otherNodesDico, System.Random currentRandom, Dictionary<GraphCondition, bool> conditionOverrides, LevelGenerator.FinalLevelGraph finalLevelGraph)
        {
            // Only the first input is considered. The lookup finds the parent's output port that
            // points at this condition, and that port will be redirected.
            IndexedPortData parentNode = otherNodesDico[previousNodes[0].linkedNodeGuid].nextNodes.Find(n => n.linkedNodeGuid == guid);
            // The condition is tested before any override is checked, so a random condition still
            // advances the random source even when an override replaces its result.
            bool doRandomPath = condition.IsValid(currentRandom);

            if (LevelGenerator.Instance.GetSettings.useConditionNodeOverrides)
            {
                // An override applies only when the condition has an entry. Otherwise the tested
                // result stands.
                doRandomPath = conditionOverrides.ContainsKey(condition) ? conditionOverrides[condition] : doRandomPath;
            }

            if (doRandomPath)
            {
                // With no node wired to the chosen branch, the parent loses its output to this
                // condition, and that path ends there.
                if (string.IsNullOrEmpty(trueOutputGuid))
                {
                    otherNodesDico[previousNodes[0].linkedNodeGuid].nextNodes.Remove(parentNode);
                    return;
                }

                // This is the chosen child's input port that pointed back at the condition.
                IndexedPortData trueNode = otherNodesDico[trueOutputGuid].previousNodes.Find(n => n.linkedNodeGuid == guid);

                // The splice needs links in both directions. A missing back-reference on either
                // side stops generation with an exception.
                if (parentNode == null || trueNode == null)
                {
                    throw new Exception("Condition Node is broken");
                }

                //Reset the next node of the upper node
                parentNode.linkedNodeGuid = trueOutputGuid;

                //Reset the previous node of the lower node
                trueNode.linkedNodeGuid = previousNodes[0].linkedNodeGuid;
            }
            else
            {
                if (string.IsNullOrEmpty(falseOutputGuid))
                {
                    otherNodesDico[previousNodes[0].linkedNodeGuid].nextNodes.Remove(parentNode);
                    return;
                }

                // The false branch mirrors the true branch: it looks up the child's input port
                // that points at this condition.
                IndexedPortData falseNode = otherNodesDico[falseOutputGuid].previousNodes.Find(n => n.linkedNodeGuid == guid);

                if (parentNode == null || falseNode == null)
                {
                    throw new Exception("Condition Node is broken");
                }

                parentNode.linkedNodeGuid = falseOutputGuid;
                falseNode.linkedNodeGuid = previousNodes[0].linkedNodeGuid;
            }
        }

        public override string GetName()
        {
            return condition.name;
        }
    }

    [Serializable]
    public class RandomSelectNodeData : NodeData
    {
        public List<(NodeDescriptor, float)> nodesToChoose;

        public override NodeData Copy()
        {
            RandomSelectNodeData copy = new RandomSelectNodeData
            {
                nodesToChoose = new List<(NodeDescriptor, float)>(nodesToChoose),
            };

            DeepCopyNodeDataTo(copy);

            return copy;
        }

        public override void ProcessNodeLogic(Dictionary<string, NodeData> otherNodesDico, System.Random currentRandom, Dictionary<GraphCondition, bool> conditionOverrides, LevelGenerator.FinalLevelGraph finalLevelGraph)
        {
            // The new level node keeps this node's guid and copies of its port lists. The lists
            // hold the same port objects, so later rewiring through either node is visible in
            // both.
            LevelNodeData levelNodeBuilder = new LevelNodeData
            {
                guid = guid,
                isStart = isStart,
                nextNodes = new List<IndexedPortData>(nextNodes),
                previousNodes = new List<IndexedPortData>(previousNodes),
            };

            // Weights need not sum to 1. For weights 1 and 3 the total is 4, and a roll of 2.5
            // misses the first running sum (1) but falls below the second (4), so index 1 is
            // chosen.
            float maxChance = 0;
            foreach (var nodeChance in nodesToChoose)
            {
                maxChance += nodeChance.Item2;
            }

            float randomRoll = (float)currentRandom.NextDouble() * maxChance;
            float currentSum = 0;
            // If no running sum exceeds the roll, the first entry is used.
            int nodeToUseIndex = 0;

            for (int i = 0; i < nodesToChoose.Count; i++)
            {
                currentSum += nodesToChoose[i].Item2;
                if (randomRoll < currentSum)
                {
                    nodeToUseIndex = i;
                    break;
                }
            }

            levelNodeBuilder.nodeDescriptor = nodesToChoose[nodeToUseIndex].Item1;
            finalLevelGraph.nodes.Add(guid, levelNodeBuilder);
        }

        public override string GetName()
        {
            return "randomSelectNode";
        }
    }

    [Serializable]
    public class RandomInputNodeData : NodeData
    {
        public int inputCount;
        public int outputCount;

        public override NodeData Copy()
        {
            var copy = new RandomInputNodeData()
            {
                inputCount = inputCount,
                outputCount = outputCount,
            };

            DeepCopyNodeDataTo(copy);

            return copy;
        }

        public override void ProcessNodeLogic(Dictionary<string, NodeData> otherNodesDico, System.Random currentRandom, Dictionary<GraphCondition, bool> conditionOverrides, LevelGenerator.FinalLevelGraph finalLevelGraph)
        {
            // Each output port is given a different input chosen at random. Inputs left over
            // afterwards are detached.
            List<int> linkedIndexes = new List<int>();

            foreach (var outputNodePort in nextNodes)
            {
                // Picks a position among the inputs not yet used. When every input is taken,
                // Next(0) returns 0 and no index matches, so extra outputs stay pointing at this
                // node.
                int rand = currentRandom.Next(previousNodes.Count - linkedIndexes.Count());

                // Each used index that is skipped shifts rand up by one, so rand ends up selecting
                // the rand-th unused input. With 3 inputs, index 1 used and rand 1: index 0 is
                // unused but not 1, index 1 raises rand to 2, and index 2 is picked.
                for (int i = 0; i < previousNodes.Count; i++)
                {
                    if (linkedIndexes.Contains(i))
                    {
                        rand++;
                        continue;
                    }
                    else if (i == rand)
                    {
                        IndexedPortData nextNode = otherNodesDico[outputNodePort.linkedNodeGuid].previousNodes.Find(n => n.linkedNodeGuid == guid);

                        IndexedPortData previousNode;

                        // Several cells of one grid can point at this node. Matching on the cell
                        // index as well picks the port of the exact cell recorded on this input.
                        if (previousNodes[i].isLinkedNodeCell)
                        {
                            previousNode = otherNodesDico[previousNodes[i].linkedNodeGuid].nextNodes.Find(n => n.linkedNodeGuid == guid && n.cellIndex == previousNodes[i].cellIndex);
                        }
                        else
                        {
                            previousNode = otherNodesDico[previousNodes[i].linkedNodeGuid].nextNodes.Find(n => n.linkedNodeGuid == guid);
                        }

                        // Links the chosen input and the output directly to each other, taking
                        // this node out of that path.
                        previousNode.linkedNodeGuid = outputNodePort.linkedNodeGuid;
                        nextNode.linkedNodeGuid = previousNodes[i].linkedNodeGuid;
                        linkedIndexes.Add(i);
                        break;
                    }
                }
            }

            // Inputs that no output picked lose their port to this node, which ends those paths.
            for (int i = 0; i < previousNodes.Count; i++)
            {
                if (!linkedIndexes.Contains(i))
                {
                    // This lookup matches on guid only, so it removes the first port from that
                    // node that points here.
                    IndexedPortData detachNode = otherNodesDico[previousNodes[i].linkedNodeGuid].nextNodes.Find(n => n.linkedNodeGuid == guid);
                    otherNodesDico[previousNodes[i].linkedNodeGuid].nextNodes.Remove(detachNode);
                }
            }
        }

        public override string GetName()
        {
            return "randomInputNode";
        }
    }

    [Serializable]
    public class GridNodeData : NodeData
    {
        public int outputCount;
        /// <summary>
        /// Indexed as [x, y]. The width is GetLength(0) and the height is GetLength(1).
        /// </summary>
        public LevelNodeData[,] levelNodeGrid;

        public bool isFixedEntrance;
        public Vector2Int fixedEntranceCoords;

        public override NodeData Copy()
        {
            GridNodeData copy = new GridNodeData
            {
                outputCount = outputCount,
                isFixedEntrance = isFixedEntrance,
                fixedEntranceCoords = fixedEntranceCoords,
            };

            // Cells are rebuilt with only their descriptor, guid and spawn-rate data. Their
            // positions and ports come out empty.
            copy.levelNodeGrid = new LevelNodeData[levelNodeGrid.GetLength(0), levelNodeGrid.GetLength(1)];

            for (int y = 0; y < levelNodeGrid.GetLength(1); y++)
            {
                for (int x = 0; x < levelNodeGrid.GetLength(0); x++)
                {
                    copy.levelNodeGrid[x, y] = new LevelNodeData
                    {
                        nodeDescriptor = levelNodeGrid[x, y].nodeDescriptor,
                        guid = levelNodeGrid[x, y].guid,
                    };

                    if (levelNodeGrid[x, y].categorySpawnRatesData != null)
                        copy.levelNodeGrid[x, y].categorySpawnRatesData = new List<(int, int)>(levelNodeGrid[x, y].categorySpawnRatesData);
                }
            }

            DeepCopyNodeDataTo(copy);

            return copy;
        }

        public override List<LevelNodeData> GetLevelNodes()
        {
            List<LevelNodeData> nodes = new List<LevelNodeData>();

            // A foreach over a 2D array in C# varies the last index fastest, so cells come out as
            // [0,0], [0,1] and so on, then [1,0].
            foreach (LevelNodeData node in levelNodeGrid)
            {
                nodes.Add(node);
            }

            return nodes;
        }

        public override bool IsFinalNode()
        {
            return true;
        }

        public override string GetName()
        {
            return "gridNode";
        }
    }

    [Serializable]
    public class StickyNoteData
    {
        /// <summary>
        /// Editor-only annotation data: the note's rectangle, its text, a theme index and a font
        /// size.
        /// </summary>
        public Rect position;
        public string title, text;
        public int theme, fontSize;
    }
}

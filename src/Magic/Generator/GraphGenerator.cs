/*
 * Grows a graph of linked nodes from a GraphDescriptor. Each step picks an open node by weighted
 * chance and then a weighted rule whose sub-rules and CanNodeBeUsed accept that node.
 * Post-generation rules then run, and a failed run restarts with a new seed. The run's state
 * (currentGraph, CurrentRandom, IterationsDone, fail) lives on the singleton Instance. Sub-rules
 * and helpers such as GetNodeDistance and GetFirstNodeOfType read that state, so they work on
 * whichever graph Generate last started. Node queries rebuild their lists by walking links from
 * the root on every call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Magic.Helpers;
using Sirenix.Serialization;
using UnityEngine;


namespace Magic.Generator
{
    /// <summary>
    /// Partial class: only the members below are shown.
    /// </summary>
    public class GraphGenerator : SingletonScriptableObject<GraphGenerator>
    {
        [Serializable]
        public class NodePreviewDebugInfo
        {
            public Sprite debugSprite;
            public Color debugColor;
            public Vector3 debugIconScale = Vector3.one;
        }

        [Serializable]
        public class NodePreviewInfoPerNodeDescriptor
        {
            public NodeDescriptor descriptor;
            public Color color;
            public Color textColor;
        }

        public GraphDescriptor linkedDescriptor;
        public bool autoSeedRefresh;
        public Color defaultNodeColor;
        public Color defaultNodeTextColor;
        public GameObject nodePrefabDebug, linkPrefabDebug;
        /// <summary>
        /// Range attribute limits the inspector value to 180–360.
        /// </summary>
        [Range(180, 360f)] public float previewAngleRange;
        [Space(20)]
        public int iterationCount = 7;
        [Space(5)]
        public int seed = 1000;
        /// <summary>
        /// Also read by IterationsRatioSubRule to know how far the growth phase has gone.
        /// </summary>
        public int IterationsDone { get; private set; }
        public int maxGraphGenerationTries = 10;
        public int maxGraphThenLevelTries = 10;
        /// <summary>
        /// Recreated from seed at the start of each Generate run.
        /// </summary>
        public System.Random CurrentRandom { get; private set; }
        public bool logs;
        public bool generatePreview = true;
        public float distNodes = 8f;
        [Range(0.1f, 1)]
        public float angleDivider = 0.75f;
        public float nodeDebugWidth = 1.75f, nodeDebugheight = 1.75f;
        public int maxGraphVisualIteration = 30;
        public float waitBetweenStepByStepGeneration = .5f;
        public float angleNodesLinksPreview = 30;
        [HideInInspector]
        public string exportAssetPath;
        private GeneratedGraph newCreatedScriptable;
        private Graph currentGraph;

        private FailType fail;
        private GameObject prevGo;
        private int currentGenerationTryCpt;
        
        
        /// <summary>
        /// Grows a graph from linkedDescriptor, retrying up to maxGraphGenerationTries, and hands it
        /// back in a GeneratedGraph with the iterations done and the seed used.
        /// </summary>
        public GeneratedGraph GenerateGraph()
        {
            // Reset only here, so retries started from Generate share this counter and stop at
            // maxGraphGenerationTries.
            currentGenerationTryCpt = 0;
            Graph graph = new Graph { graphDescriptor = linkedDescriptor };
            GeneratorUtility.StartCoroutine(Generate(graph), this);

            newCreatedScriptable = CreateInstance<GeneratedGraph>();
            newCreatedScriptable.graph = graph;
            // IterationsDone and seed are ints and are copied as they stand when this line runs;
            // later retries that change them do not update this data.
            newCreatedScriptable.additionnalData = new GeneratedGraph.AdditionnalData { totalIteration = IterationsDone, seed = seed };
            return newCreatedScriptable;
        }

        /// <summary>
        /// Générer un graphe à partir d'une distribution de noeud pondérée par leur probabilité
        /// </summary>
        public static IEnumerator Generate(Graph graph, bool wait = false)
        {
            // In play mode, step-by-step waiting is turned off so the loop never yields.
            if (Application.isPlaying)
            {
                wait = false;
            }

            // The root is replaced by a fresh node of the initial type, so nodes from an earlier
            // run are no longer reachable from it.
            graph.data.rootNode = new GraphNode()
            {

                descriptor = graph.graphDescriptor.initialNode
            };
            // Stored before anything else, so sub-rules and static helpers reading
            // Instance.currentGraph see this graph.
            Instance.currentGraph = graph;
            if (Instance.autoSeedRefresh)
            {
                Instance.RandomizeSeed();
            }
            // ChooseNode, ChooseRule, GetRandomNodeOfType and the post-generation rules draw from
            // this generator.
            Instance.CurrentRandom = new System.Random(Instance.seed);
            List<GraphNode> allNodes = new List<GraphNode> {graph.data.rootNode};
            // Holds nodes for which no rule fit in the current graph state; it is cleared after
            // every successful step.
            List<GraphNode> excludedNodes = new List<GraphNode>();
            Instance.IterationsDone = 0;
            Instance.fail = FailType.None;
            
            // Clears each rule's apply count before the run.
            for (int i = 0; i < graph.graphDescriptor.allRules.Count; i++)
            {
                graph.graphDescriptor.allRules[i].Reset();
            }

            // Stops on a failure, after iterationCount successful steps, or when no open node
            // remains.
            while (Instance.fail == FailType.None && Instance.IterationsDone < Instance.iterationCount && allNodes.Count > 0)
            {
                if (!CleanNodeList(allNodes))
                {
                    Instance.fail = FailType.NoNodeAfterClean;
                    break;
                }
                
                // Null only when every open node is excluded. If any were excluded, all were
                // rejected by the rules, which is NoPossibleRule; otherwise it is NoPossibleNode.
                GraphNode node = ChooseNode(allNodes, excludedNodes, graph.graphDescriptor);
                if (node == null)
                {
                    if (excludedNodes.Count > 0)
                    {
                        Instance.fail = FailType.NoPossibleRule;
                        break;
                    }
                    else
                    {
                        Instance.fail = FailType.NoPossibleNode;
                        break;
                    }
                    
                }

                RuleToApply rule = ChooseRule(node, graph.graphDescriptor, allNodes);
                // A node without a fitting rule is excluded, and the loop tries again without
                // counting an iteration.
                if (rule == null)
                {
                    excludedNodes.Add(node);
                    continue;
                }

                rule.rule.ApplyRule(node, graph, allNodes);
                rule.OnApplyRule();
                // Rebuilt from the root so the nodes just added become candidates; full nodes come
                // back in too and are dropped by the clean below.
                UpdateNodeList(allNodes);
                Instance.IterationsDone++;

                if (!CleanNodeList(allNodes))
                {
                    Instance.fail = FailType.NoNodeAfterClean;
                    break;
                }

                // Cleared because the changed graph may let excluded nodes take a rule now.
                excludedNodes.Clear();
                if (wait)
                {
                    yield return new WaitForSecondsRealtime(Instance.waitBetweenStepByStepGeneration);
                }
            }

            // Post-generation rules run even after a failed growth phase; a false result is only
            // logged and does not set fail.
            for (var index = 0; index < graph.graphDescriptor.postGenerationRules.Count; index++)
            {
                if (!graph.graphDescriptor.postGenerationRules[index].OnApplyRule(graph, allNodes,
                        Instance.CurrentRandom))
                {
                    MagicDebug.DebugLogError(
                        "PostGenRuleFailed : " + graph.graphDescriptor.postGenerationRules[index].name + " seed: " + Instance.seed + " Iterations: " + Instance.iterationCount);
                }
            }

            // On failure a new coroutine is started with a new seed until maxGraphGenerationTries
            // is reached; it regenerates currentGraph, the graph passed in, and
            // currentGenerationTryCpt is reset only by GenerateGraph.
            if (Instance.fail != FailType.None)
            {
                Instance.currentGenerationTryCpt++;
                // Once the counter reaches the limit, the failed graph is kept as it is.
                if (Instance.currentGenerationTryCpt < Instance.maxGraphGenerationTries)
                {
                    Instance.RandomizeSeed();
                    GeneratorUtility.StartCoroutine(Generate(Instance.currentGraph, wait), Instance);
                    
                }
            }
        }

        [Serializable]
        public class Graph
        {
            [Serializable]
            public class GraphNodeData
            {
                /// <summary>
                /// The whole graph is reached from here; links are stored only in the nodes.
                /// Unity's serializer skips this field and Odin's serializer stores it, including
                /// references between nodes that point back at each other.
                /// </summary>
                [NonSerialized]
                [OdinSerialize]
                public GraphNode rootNode;
            }
            
            public GraphDescriptor graphDescriptor;

            
            
            [NonSerialized, OdinSerialize]
            public GraphNodeData data = new GraphNodeData();
        }

        [Serializable]
        public class GraphNode
        {
            [NonSerialized, OdinSerialize]
            public List<GraphNode> linkedNodes = new List<GraphNode>();

            [HideInInspector] public NodeDescriptor descriptor;
            [NonSerialized, HideInInspector]
            public int category = RoomCategories.None;

            [NonSerialized, HideInInspector]
            public Color color = Color.white;
            public int LinkedNodesCount => linkedNodes.Count;
            /// <summary>
            /// With maxPossibleLinks 3 and one link this is 2; at zero or below the node is full,
            /// and CleanNodeList removes it from the open list.
            /// </summary>
            public int AvailableLinksCount => descriptor.maxPossibleLinks - LinkedNodesCount;

            /// <summary>
            /// Removes every entry equal to node, but only from this node's list; the other node
            /// keeps its link unless it is removed there too.
            /// </summary>
            public void RemoveLinkTo(GraphNode node)
            {
                for (int i = 0; i < linkedNodes.Count; i++)
                {
                    if (linkedNodes[i] == node)
                    {
                        linkedNodes.RemoveAt(i);
                        i--;
                    }
                }
            }

            /// <summary>
            /// Copies only the descriptor; links, category and color start at their defaults.
            /// </summary>
            public GraphNode Copy()
            {
                return new GraphNode()
                {
                    descriptor = descriptor,
                };
            }
        }


        [Serializable]
        public class DebugNode
        {
            public GraphNode node;
            public GameObject debugObject;
        }
        
        [Serializable]
        public class RuleToApply
        {
            /// <summary>
            /// Incremented by Generate after each application of this rule and zeroed by Reset at
            /// the start of a run.
            /// </summary>
            private int appliedCount;


            public void Reset()
            {
                appliedCount = 0;
            }

            public void OnApplyRule()
            {
                this.appliedCount++;
            }

            public int GetApplyCount()
            {
                return appliedCount;
            }

            /// <summary>
            /// Weight relative to the other rules that fit the same node.
            /// </summary>
            public float ChanceToBeChosen = 1;
            public RuleDescriptor rule;
        }


        [Serializable]
        public class NodeToUse
        {
            public NodeDescriptor node;
            public float ChanceToBeChosen = 1;
        }

        public enum Direction
        {
            Up = 0,
            left = 1,
            Right = 2,
            Down = 3,
        }

        public enum FailType
        {
            None = 0,
            NoPossibleNode = 1,
            NoPossibleRule = 2,
            NoNodeAfterClean = 3,
            PostGenRulesFail = 4,
        }


        /// <summary>
        /// Picks one of the rules that pass RespectAllSubRules and CanNodeBeUsed for the node,
        /// chosen at random weighted by ChanceToBeChosen.
        /// </summary>
        public static RuleToApply ChooseRule(GraphNode node, GraphDescriptor desc, List<GraphNode> allNodes)
        {
            List<RuleToApply> ruleList = new List<RuleToApply>();
            float chanceSum = 0f;
            for (int r = 0; r < desc.allRules.Count; r++)
            {
                if (desc.allRules[r].rule.RespectAllSubRules(desc.allRules[r],
                        Instance.currentGraph, allNodes, node) &&
                    desc.allRules[r].rule.CanNodeBeUsed(node,allNodes))
                {
                    ruleList.AddUniqueList(desc.allRules[r]);
                    chanceSum += desc.allRules[r].ChanceToBeChosen;
                }
            }


            // With weights 1 and 3 the sum is 4 and rd falls in [0,4). For rd = 2.5, the running
            // sum is 1 after the first rule, which is not greater, and 4 after the second, so
            // index 1 is chosen.
            var rd = NextFloat(Instance.CurrentRandom) * chanceSum;
            float sum = 0f;
            int chosenIndex = 0;
            for (int i = 0; i < ruleList.Count; i++)
            {
                sum += ruleList[i].ChanceToBeChosen;
                if (rd < sum)
                {
                    chosenIndex = i;
                    break;
                }
            }

            // Returns null when no rule fits. If every weight is 0, rd is 0, no "rd < sum" holds,
            // and index 0 is returned.
            return ruleList.Count > 0 ? ruleList[chosenIndex] : null;
        }

        /// <summary>
        /// Same weighted draw as ChooseRule, over the nodes not excluded, with weights from
        /// desc.GetChanceToBeChosen.
        /// </summary>
        private static GraphNode ChooseNode(List<GraphNode> nodeList, List<GraphNode> excludedNodeList, GraphDescriptor desc)
        {
            List<GraphNode> possibleNodes = new List<GraphNode>();
            foreach (GraphNode node in nodeList)
            {
                if (!excludedNodeList.ContainsCustom(node))
                {
                    possibleNodes.Add(node);
                }
            }

            if (possibleNodes.Count == 0)
            {
                return null;
            }

            float chanceSum = GetNodesChancesSum(possibleNodes, desc);
            var rd = NextFloat(Instance.CurrentRandom) * chanceSum;
            float sum = 0f;
            int chosenIndex = 0;
            for (int i = 0; i < possibleNodes.Count; i++)
            {
                sum += desc.GetChanceToBeChosen(possibleNodes[i]);
                if (rd < sum)
                {
                    chosenIndex = i;
                    break;
                }
            }

            return possibleNodes[chosenIndex];
        }

        private static float GetNodesChancesSum(List<GraphNode> nodeList, GraphDescriptor desc)
        {
            float sum = 0f;
            for (int i = 0; i < nodeList.Count; i++)
            {
                sum += desc.GetChanceToBeChosen(nodeList[i]);
            }

            return sum;
        }

        /// <summary>
        /// Remove all nodes with no available linked nodes remaining
        /// </summary>
        /// <param name="nodeList">The node list to clean</param>
        /// <returns>If there is still possible node to add</returns>
        private static bool CleanNodeList(List<GraphNode> nodeList)
        {
            for (int i = 0; i < nodeList.Count; i++)
            {
                // Removes null and full nodes; the i-- keeps the loop from skipping the entry that
                // moves into the freed slot.
                if (nodeList[i] == null || (nodeList[i].AvailableLinksCount) <= 0)
                {
                    nodeList.RemoveAt(i);
                    i--;
                }
            }

            if (nodeList.Count <= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Clamps a negative seed to 0.
        /// </summary>
        private void CheckSeedValid()
        {
            if (seed < 0)
            {
                seed = 0;
            }
        }

        /// <summary>
        /// Despite the name, this returns every node of the type that has at least one free link,
        /// not only nodes with a single link.
        /// </summary>
        public static List<GraphNode> GetAllLeafOfType(Graph g, NodeDescriptor n)
        {
            List<GraphNode> res = new List<GraphNode>();
            List<GraphNode> all = GetAllNodes(g);
            for (int i = 0; i < all.Count; i++)
            {
                if (all[i].AvailableLinksCount >= 1 && all[i].descriptor == n)
                {
                    res.Add(all[i]);
                }
            }

            return res;
        }

        public static GraphNode GetRandomNodeOfType(Graph g,NodeDescriptor n)
        {
                int count = 0;
            List<GraphNode> all = GetAllNodes(g);
            GraphNode res = null;
            for (int i = 0; i < all.Count; i++)
            {
                if (all[i].descriptor == n)
                {
                    count++;
                }
            }
            
            
            // Next(0, count) returns a value in [0, count). When count is 0 it returns 0, no node
            // matches, and null is returned.
            int rd = Instance.CurrentRandom.Next(0, count);

            int c = 0;
            for (int i = 0; i < all.Count; i++)
            {
                if (all[i].descriptor == n)
                {
                    if (c == rd)
                    {
                        res = all[i];
                        break;
                    } 
                    c++;   
                }
            }


            return res;
            
        }
        
        public static List<GraphNode> GetAllNodesOfType(Graph g, NodeDescriptor n)
        {
            List<GraphNode> res = new List<GraphNode>();
            List<GraphNode> all = GetAllNodes(g);
            for (int i = 0; i < all.Count; i++)
            {
                if (all[i].descriptor == n)
                {
                    res.Add(all[i]);
                }
            }

            return res;
        }

        public static int GetNodeTypeCount(Graph g, NodeDescriptor n)
        {
            int count = 0;
            List<GraphNode> all = GetAllNodes(g);
            for (int i = 0; i < all.Count; i++)
            {
                if (all[i].descriptor == n)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Returns a value in [0, 1).
        /// </summary>
        public static float NextFloat(System.Random rand)
        {
            return (float) rand.NextDouble();
        }

        private void RandomizeSeed()
        {
            // Uses Unity's global random rather than CurrentRandom, so the new seed does not
            // follow from the old one; Range with int arguments excludes int.MaxValue.
            seed = UnityEngine.Random.Range(0, int.MaxValue);
        }

        /// <summary>
        /// Counts Transform ancestors; a root transform gives 0.
        /// </summary>
        private int GetDepth(Transform t)
        {
            int depth = 0;

            while (t.parent != null)
            {
                depth++;
                t = t.parent;
            }

            return depth;
        }

        public static int GetTotalNodeCount(Graph g)
        {
            List<GraphNode> nodes = new List<GraphNode>();
            FillNodeListRecursive(g.data.rootNode, nodes);
            return nodes.Count;
        }

        /// <summary>
        /// Depth-first walk over links. The Contains check stops revisits, so cycles end, but each
        /// check scans the list, so cost grows with the square of the node count.
        /// </summary>
        public static void FillNodeListRecursive(GraphNode n, List<GraphNode> nodes)
        {
            nodes.AddUniqueList(n);
            for (int i = 0; i < n.linkedNodes.Count; i++)
            {
                if (!nodes.Contains(n.linkedNodes[i]))
                {
                    FillNodeListRecursive(n.linkedNodes[i], nodes);
                }
            }
        }

        private static void UpdateNodeList(List<GraphNode> nodeList)
        {
            // Refills the caller's list in place, so references held by Generate stay valid.
            nodeList.Clear();
            FillNodeListRecursive(Instance.currentGraph.data.rootNode, nodeList);
        }

        public static List<GraphNode> GetAllNodes(Graph g)
        {
            List<GraphNode> nodeList = new List<GraphNode>();
            FillNodeListRecursive(g.data.rootNode, nodeList);
            return nodeList;
        }
        public static List<GraphNode> GetAllNodesDeepCopy(Graph g)
        {
            List<GraphNode> nodeList = new List<GraphNode>();
            GraphNode n = g.data.rootNode.Copy();
            // Returns the copies in visit order, with the root's copy first.
            FillNodeListRecursiveDeep(null, g.data.rootNode,null, nodeList);
            return nodeList;
        }
        /// <summary>
        /// Each copy is linked both ways to the copy of the node it was reached from; recursion
        /// skips only the original it came from.
        /// </summary>
        public static void FillNodeListRecursiveDeep(GraphNode previousNode, GraphNode toCopy,GraphNode previousNodeToCopy ,List<GraphNode> nodes)
        {
            GraphNode n = toCopy.Copy();
            nodes.Add(n);
            if (previousNode != null)
            {
                previousNode.linkedNodes.Add(n);
                n.linkedNodes.Add(previousNode);
            }
            for (int i = 0; i < toCopy.linkedNodes.Count; i++)
            {
                    if (toCopy.linkedNodes[i]!=previousNodeToCopy)
                    {
                        FillNodeListRecursiveDeep(n,toCopy.linkedNodes[i],toCopy,nodes);        
                    }
                    
               
            }
        }

        public static GraphNode GetFirstNodeOfType(NodeDescriptor type)
        {
            // Searches Instance.currentGraph, not a graph argument, and returns the first match in
            // depth-first order from the root, or null.
            List<GraphNode> nodes = GetAllNodes(Instance.currentGraph);

            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].descriptor == type)
                {
                    return nodes[i];
                }
            }

            return null;
        }


        /// <summary>
        /// Bookkeeping for one node during the breadth-first search in GetNodeDistance.
        /// </summary>
        public class NodeHelpDistance
        {
            public GraphNode node;
            public bool visited;
            public int distance;
        }


        /// <summary>
        /// Linear search; returns null when x is not in the list.
        /// </summary>
        public static NodeHelpDistance GetNodeHelpDistance(GraphNode x, List<NodeHelpDistance> list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].node == x)
                {
                    return list[i];
                }
            }

            return null;
        }


        /// <summary>
        /// Breadth-first search from u that counts links: in root–A–B, the distance from root to B
        /// is 2. Both nodes must be in the current graph, and nodes not reached from u keep a
        /// distance of 0.
        /// </summary>
        public static int GetNodeDistance(GraphNode u, GraphNode v)
        {
            List<GraphNode> nodes = GetAllNodes(Instance.currentGraph);
            List<NodeHelpDistance> helper = new List<NodeHelpDistance>();
            for (int i = 0; i < nodes.Count; i++)
                helper.Add(new NodeHelpDistance()
                {
                    node = nodes[i],
                    distance = 0,
                    visited = false,
                });
            List<NodeHelpDistance> queue = new List<NodeHelpDistance>();
            NodeHelpDistance current = GetNodeHelpDistance(u, helper);
            queue.Add(current);
            current.visited = true;
            while (queue.Count > 0)
            {
                current = queue.FirstCustom();
                // Taking from the front keeps the order first-in, first-out, so each node is first
                // reached by a shortest path.
                queue.RemoveAt(0);


                for (int j = 0; j < current.node.LinkedNodesCount; j++)
                {
                    NodeHelpDistance target = GetNodeHelpDistance(current.node.linkedNodes[j], helper);
                    if (!target.visited)
                    {
                        target.distance = 1 + current.distance;
                        queue.Add(target);
                        target.visited = true;
                    }
                }
            }

            return GetNodeHelpDistance(v, helper).distance;
        }
        private IEnumerator GenerateGraphThenLevelRun()
        {
            yield return null;
        }
        private IEnumerator GenerateGraphThenLevelMultipleUntilSuccessRun()
        {
            yield return null;
        }
    }
}

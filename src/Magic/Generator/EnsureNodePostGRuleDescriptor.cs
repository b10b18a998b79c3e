/*
 * Makes sure a graph contains a node of type nodeToHave by turning one existing node into it.
 * GetAllPossibleNodesRecursive walks from the root and stops at nodes of type
 * mustBeBeforeThisNode. It collects nodes of a replaceable type that have no more links than
 * nodeToHave allows. OnApplyRule picks one of them at random with the generator's Random.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Magic.Generator
{
    
    [CreateAssetMenu(
        menuName = "Magic/Generator/Rule/Post Generation Ensure Node Rule", order = 1000)]
    public class EnsureNodePostGRuleDescriptor : PostGenerationRuleDescriptor
    {
        public NodeDescriptor nodeToHave;
        public List<NodeDescriptor> replaceableNodes;
        public NodeDescriptor mustBeBeforeThisNode;
        public override bool OnApplyRule(GraphGenerator.Graph g, List<GraphGenerator.GraphNode> otherNodes,
            System.Random random)
                    {
                       List<GraphGenerator.GraphNode> possibleNodesToSubstitute= new List<GraphGenerator.GraphNode>();
                        GetAllPossibleNodesRecursive(null,g.data.rootNode,possibleNodesToSubstitute);
                        if (possibleNodesToSubstitute.Count<=0)
                        {
                            return false;      
                        }
                        
                        // Only the descriptor changes; the node keeps its links and its place in
                        // the graph.
                        possibleNodesToSubstitute[random.Next(possibleNodesToSubstitute.Count)].descriptor = nodeToHave;
                        return true;
                    }
                    
                    public  void GetAllPossibleNodesRecursive(GraphGenerator.GraphNode previousNode,GraphGenerator.GraphNode node,List<GraphGenerator.GraphNode>nodes)
                    {
                    // The walk neither takes such a node nor goes past it.
                    if (node.descriptor==mustBeBeforeThisNode)
                    {
                        return;
                    }
                        // With nodeToHave.maxPossibleLinks at 2, a replaceable node with three
                        // links is skipped because it would exceed the new type's limit.
                        if (replaceableNodes.Contains(node.descriptor)&& node.linkedNodes.Count<=nodeToHave.maxPossibleLinks)
                            nodes.Add(node);
                        for (int i = 0; i < node.linkedNodes.Count; i++)
                        {
                            if (node.linkedNodes[i] != previousNode)
                            {
                                GetAllPossibleNodesRecursive(node, node.linkedNodes[i], nodes);
                            }
                        }
                    }
    }
}

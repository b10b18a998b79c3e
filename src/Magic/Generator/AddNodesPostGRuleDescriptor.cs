/*
 * Adds content to a finished graph by applying substitution rules to chosen nodes, up to
 * maxNodeToHaveCount successful applications. GetAllPossibleNodesRecursive walks the graph once
 * from the root and gathers candidates. A candidate must lie past a mustBeAfterThisNode node and
 * before any mustBeBeforeThisNode node, must be a path end when that is required, and must have a
 * rule from GetAppliableRule. OnApplyRule then takes candidates one at a time, either the farthest
 * from the root or a random one. It checks the rule's sub-rules, applies the rule and drops the
 * candidate whether or not that worked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Magic.Generator
{

    [CreateAssetMenu(
        menuName = "Magic/Generator/Rule/Post Generation Add Node Rule", order = 1000)]
    public class AddNodesPostGRuleDescriptor : PostGenerationRuleDescriptor
    {
        /// <summary>
        /// Nodes of these types are never candidates and the search does not go past them, so only
        /// nodes between the root and them are considered.
        /// </summary>
        public List<NodeDescriptor> mustBeBeforeThisNode;
        /// <summary>
        /// Only nodes reached from the root through a node of this type, that node included, can be
        /// candidates; when null, every node qualifies.
        /// </summary>
        public NodeDescriptor mustBeAfterThisNode;
        /// <summary>
        /// When set, only nodes with exactly one link, the ends of paths, are candidates.
        /// </summary>
        public bool onlyPathEndings;
        public bool longestPathPossible;
        /// <summary>
        /// Upper limit on successful applications in one call, not on candidates tried.
        /// </summary>
        public int maxNodeToHaveCount;
        /// <summary>
        /// Tried in list order; the first rule whose CanNodeBeUsed accepts a node is the one
        /// applied to it.
        /// </summary>
        public List<SubstitutionRuleDescriptor> rulesToApply;

        public override bool OnApplyRule(GraphGenerator.Graph g, List<GraphGenerator.GraphNode> otherNodes,
            System.Random random)
        {
            
            List<GraphGenerator.GraphNode> possibleNodesToSubstitute = new List<GraphGenerator.GraphNode>();
            // Candidates are gathered once, so nodes created by the rules below are not picked in
            // the same call. Passing true when mustBeAfterThisNode is null starts the walk in the
            // already-passed state.
            GetAllPossibleNodesRecursive(null, g.data.rootNode, possibleNodesToSubstitute,
                mustBeAfterThisNode == null);

            if (possibleNodesToSubstitute.Count <= 0)
            {
                return false;
            }
            int applyCount = 0;
            // Each pass removes one candidate, so the loop runs at most as many times as there
            // were candidates.
            while (applyCount < maxNodeToHaveCount && possibleNodesToSubstitute.Count > 0)
            {
                int indexToSubstitute = -1;
                // The farthest candidate wins, and the strict > keeps the first of equal
                // distances. Distances are recomputed on each pass because applied rules change
                // the graph. A candidate at distance 0, which can only be the root, is never
                // chosen, so if it is the only one left the index stays -1 and the loop breaks.
                if (longestPathPossible)
                {
                    int maxDist = 0;
                    for (int i = 0; i < possibleNodesToSubstitute.Count; i++)
                    {
                        int nodeDist = GraphGenerator.GetNodeDistance(possibleNodesToSubstitute[i], g.data.rootNode);
                        if (nodeDist>maxDist)
                        {
                            maxDist = nodeDist;
                            indexToSubstitute = i;
                        }
                    }
                }
                else
                {
                    indexToSubstitute = random.Next(possibleNodesToSubstitute.Count);
                }
                
                
                if (indexToSubstitute >= 0)
                {


                    // Not null here, since the walk only kept nodes for which GetAppliableRule
                    // found a rule.
                    SubstitutionRuleDescriptor substitutionRule = GetAppliableRule(possibleNodesToSubstitute[indexToSubstitute]);
                        // The && makes ApplyRule run only after the sub-rules pass; a rejected or
                        // failed candidate is still removed below and is not counted.
                        if (
                            substitutionRule.RespectAllSubRules(new GraphGenerator.RuleToApply()
                            {
                                rule = substitutionRule
                            },g,otherNodes,possibleNodesToSubstitute[indexToSubstitute])
                            &&
                            substitutionRule.ApplyRule(possibleNodesToSubstitute[indexToSubstitute],g, otherNodes)
                            )
                        {
                            applyCount++;
                           
                        }
                }
                else
                {
                    break;
                }
                
                possibleNodesToSubstitute.RemoveAt(indexToSubstitute);
            }

            // Returns false when no rule was applied, even if candidates existed.
            if (applyCount<=0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Return an appliable rule  from node
        /// </summary>
        public SubstitutionRuleDescriptor GetAppliableRule(GraphGenerator.GraphNode node)
        {
            foreach (var rule in rulesToApply)
            {
                if (rule.CanNodeBeUsed(node, null))
                {
                    return rule;
                }
            }
            return null;
        }

        /// <summary>
        /// Depth-first from the root; each call skips the link back to previousNode.
        /// </summary>
        public void GetAllPossibleNodesRecursive(GraphGenerator.GraphNode previousNode, GraphGenerator.GraphNode node,
            List<GraphGenerator.GraphNode> nodes, bool passedAfterNode)
        {
            // Also catches the root, which the check before each recursive call below never sees.
            if (mustBeBeforeThisNode != null && mustBeBeforeThisNode.Contains(node.descriptor))
            {
                return;
            }

            // passedAfterNode is a by-value parameter, so setting it here affects only this node's
            // subtree.
            if (node.descriptor == mustBeAfterThisNode)
            {
                passedAfterNode = true;
            }

            // With onlyPathEndings set, a node linked to two neighbours is skipped even if a rule
            // fits it.
            if (passedAfterNode && GetAppliableRule(node)!=null && (!onlyPathEndings || node.LinkedNodesCount == 1))
                
                    nodes.Add(node);


            for (int i = 0; i < node.linkedNodes.Count; i++)
            {
                if (node.linkedNodes[i] != previousNode)
                {
                    if (mustBeBeforeThisNode == null || !mustBeBeforeThisNode.Contains(node.linkedNodes[i].descriptor))
                    {
                        GetAllPossibleNodesRecursive(node, node.linkedNodes[i], nodes, passedAfterNode);
                    }
                }
            }
        }
    }
}

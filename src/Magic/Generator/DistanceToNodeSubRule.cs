/*
 * Lets a rule apply only to nodes whose link distance to the first node of nodeType lies in
 * [minDistanceToNode, maxDistanceToNode]. That node is looked up in Instance.currentGraph rather
 * than in the graph argument.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Magic.Generator
{
    [CreateAssetMenu(
        menuName = "Magic/Generator/Rule/SubRule/Distance To Node SubRule", order = 1000)]
    public class DistanceToNodeSubRule : SubRuleDescriptor
    {
        public NodeDescriptor nodeType;
        public int minDistanceToNode =1;
        public int maxDistanceToNode=10;
        public override bool CanRuleBeApplied(GraphGenerator.RuleToApply rule, GraphGenerator.Graph graph,
            List<GraphGenerator.GraphNode> otherNodes, GraphGenerator.GraphNode node)
        {
            GraphGenerator.GraphNode nodeToGetDistance = GraphGenerator.GetFirstNodeOfType(nodeType);
                // If there is no node of that type yet, the rule is refused.
                if (nodeToGetDistance == null)
                {
                    return false;
                }
            int dist = GraphGenerator.GetNodeDistance(node,nodeToGetDistance);
            // Both ends are inclusive: with 1 and 10, a distance of 0 fails, 1 and 10 pass, and 11
            // fails.
            return (dist >= minDistanceToNode) && !(dist > maxDistanceToNode);

        }

        public override void OnApplyRule(GraphGenerator.RuleToApply rule, GraphGenerator.GraphNode node, GraphGenerator.Graph graph,
            List<GraphGenerator.GraphNode> otherNodes)
        {
            base.OnApplyRule(rule, node, graph,otherNodes);

        }
    }
}

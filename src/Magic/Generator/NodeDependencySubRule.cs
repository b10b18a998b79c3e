/*
 * Sub-rule that lets a rule apply only when each node type in neededNodes occurs at least once
 * anywhere in the graph, found by a linear scan of all nodes; an empty list always allows the
 * rule.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Magic.Generator
{
	public class NodeDependencySubRule : SubRuleDescriptor
	{
		public List<NodeDescriptor> neededNodes;

		public override bool CanRuleBeApplied(GraphGenerator.RuleToApply rule, GraphGenerator.Graph graph, List<GraphGenerator.GraphNode> otherNodes, GraphGenerator.GraphNode node)
		{
			// neededNodes must not be null; an empty list returns before the graph is walked.
			if (this.neededNodes.Count <= 0)
			{
				return true;
			}

			var allNodes = GraphGenerator.GetAllNodes(graph);

			var found = true;
			for (var i = 0; i < neededNodes.Count; i++)
			{
				var localFound = false;
				for (var j = 0; j < allNodes.Count; j++)
				{
					if (this.neededNodes[i] == allNodes[j].descriptor)
					{
						localFound = true;
						break;
					}
				}

				// Example: needing A and B in a graph that holds only A fails on B and stops the
				// scan.
				if (!localFound)
				{
					found = false;
					break;
				}
			}

			return found;
		}

		public override void OnApplyRule(GraphGenerator.RuleToApply rule, GraphGenerator.GraphNode node, GraphGenerator.Graph graph, List<GraphGenerator.GraphNode> otherNodes)
		{
			base.OnApplyRule(rule, node, graph, otherNodes);
		}
	}
}

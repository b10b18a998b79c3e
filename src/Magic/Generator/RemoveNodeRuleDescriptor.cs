/*
 * Rule for nodes of type toRemoveType: ApplyRule calls RemoveLinkTo with the node on every node
 * that GetAllNodes returns for the graph, then returns true.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Magic.Generator
{
	public class RemoveNodeRuleDescriptor : NormalRuleDescriptor
	{
		[Space(15)] public NodeDescriptor toRemoveType;

		public override bool CanNodeBeUsed(GraphGenerator.GraphNode node, List<GraphGenerator.GraphNode> otherNodes)
		{
			return this.toRemoveType == node.descriptor;
		}

		public override bool ApplyRule(GraphGenerator.GraphNode node, GraphGenerator.Graph graph, List<GraphGenerator.GraphNode> otherNodes)
		{
			base.ApplyRule(node, graph, otherNodes);

			var allNodes = GraphGenerator.GetAllNodes(graph);

			foreach (var graphNode in allNodes)
			{
				graphNode.RemoveLinkTo(node);
			}

			return true;
		}
	}
}

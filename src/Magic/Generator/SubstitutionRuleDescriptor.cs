/*
 * Rule that rewrites a node of type startingNode into the resultNodes types: the node takes the
 * first type, and a new node is created for each later one. In Breadth mode each new node hangs
 * off the original node; in Depth mode each new node links to the one before it, forming a chain.
 * If the node has no free link slot, its last neighbour is unlinked first and then attached to the
 * final new node.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Magic.Generator
{
	public class SubstitutionRuleDescriptor : NormalRuleDescriptor
	{
		[Space(15)] public NodeDescriptor startingNode;
		[Space(20)]public List<NodeDescriptor> resultNodes;

		public enum DepthOrBreadth
		{
			Depth,
			Breadth
		}

		public DepthOrBreadth dOrB;

		private bool StartingNodeNotNull()
		{
			return startingNode != null;
		}

		/// <summary>
		/// Seeds an empty resultNodes with startingNode followed by one null slot.
		/// </summary>
		public void StartingNodeChange()
		{
			if (startingNode != null)
			{
				if (this.resultNodes == null || this.resultNodes.Count == 0)
				{
					resultNodes = new List<NodeDescriptor>();
					resultNodes.Add(startingNode);
					resultNodes.Add(null);
				}
			}
		}

		public override bool CanNodeBeUsed(GraphGenerator.GraphNode node, List<GraphGenerator.GraphNode> otherNodes)
		{
			// Rejects when the first result type allows fewer links than the node already has, for
			// example 2 allowed against 3 existing.
			if (this.resultNodes.Count > 0 && this.resultNodes[0] != null && this.resultNodes[0].maxPossibleLinks < node.LinkedNodesCount)
			{
				return false;
			}
			// On a full node the last neighbour is moved to the end of a Depth chain, so every node
			// of the chain after the first needs a link back and one forward.
			if (dOrB == DepthOrBreadth.Depth && node.AvailableLinksCount <= 0 && this.resultNodes.Count > 1 && this.resultNodes.FindIndex(1, n => n.maxPossibleLinks < 2) >= 0)
			{
				return false;
			}
			if (dOrB == DepthOrBreadth.Breadth)
			{
				// Breadth needs one free slot per new node: three result types need two free
				// slots.
				return this.startingNode == node.descriptor && (node.AvailableLinksCount >= this.resultNodes.Count - 1);
			}
			else
			{
				return this.startingNode == node.descriptor;
			}

		}

		public override bool ApplyRule(GraphGenerator.GraphNode node, GraphGenerator.Graph graph, List<GraphGenerator.GraphNode> otherNodes)
		{
			base.ApplyRule(node, graph, otherNodes);
			if (this.resultNodes.Count <= 0)
			{
				return false;
			}

			if (resultNodes.Count == 1)
			{
				// A single result only retypes the node, and only if the new type allows at least
				// as many links as the old type's maximum.
				if (resultNodes[0].maxPossibleLinks < node.descriptor.maxPossibleLinks)
				{
					return false;
				}

				node.descriptor = this.resultNodes[0];
				return true;
			}

			GraphGenerator.GraphNode otherNode = null;
			if (node.AvailableLinksCount <= 0)
			{
				// Example: results A, B, C where C allows one link fail, since C must link both to
				// B and to the old neighbour.
				if (resultNodes[this.resultNodes.Count - 1].maxPossibleLinks < 2)
				{
					return false;
				}

				otherNode = node.linkedNodes[node.linkedNodes.Count - 1];
				otherNode.linkedNodes.Remove(node);
				node.linkedNodes.Remove(otherNode);
			}

			node.descriptor = this.resultNodes[0];
			for (var i = 1; i < this.resultNodes.Count; i++)
			{
				// A new node is made only while the current node has a free slot; otherwise that
				// result type is skipped and the loop goes on.
				if (node.AvailableLinksCount > 0)
				{
					GraphGenerator.GraphNode newNode = new GraphGenerator.GraphNode();
					newNode.descriptor = this.resultNodes[i];
					newNode.linkedNodes.Add(node);
					node.linkedNodes.Add(newNode);

					// The unlinked neighbour is reattached only if the last result node is
					// actually created.
					if (i == resultNodes.Count - 1 && otherNode != null)
					{
						newNode.linkedNodes.Add(otherNode);
						otherNode.linkedNodes.Add(newNode);
					}

					if (dOrB == DepthOrBreadth.Depth)
					{
						node = newNode;
					}
				}
			}

			return true;
		}
	}
}

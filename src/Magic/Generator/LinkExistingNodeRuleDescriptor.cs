/*
 * Rule that adds one extra link between an existing node of type linkFrom and another existing
 * node whose type is in linkTo. CanNodeBeUsed and ApplyRule test the same candidate condition: a
 * different node, not yet linked to this one, with a free link slot and within graph distance two,
 * and the source node also needs a free slot. ApplyRule picks one candidate at random and links
 * the two nodes both ways.
 */
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;
using UnityEngine;

namespace Magic.Generator
{
	public class LinkExistingNodeRuleDescriptor : NormalRuleDescriptor
	{
		[Space(35)] public NodeDescriptor linkFrom;
		[Space(35)] public List<NodeDescriptor> linkTo;

		private bool LinkFromNodeNotNull()
		{
			return linkFrom != null;
		}

		/// <summary>
		/// Gives linkTo a new empty list when a source type is set and linkTo is null or empty.
		/// </summary>
		public void LinkFromNodeChange()
		{
			if (this.linkFrom != null)
			{
				if (this.linkTo == null || this.linkTo.Count == 0)
				{
					this.linkTo = new List<NodeDescriptor>();
				}
			}
		}

		public override bool CanNodeBeUsed(GraphGenerator.GraphNode node, List<GraphGenerator.GraphNode> otherNodes)
		{
			// Refuses while the free links summed over otherNodes total 3 or less; for example,
			// three nodes with one free slot each give 3 and block the rule.
			if (this.ComputeRemainingAvailableLinks(otherNodes) <= 3)
			{
				return false;
			}

			if (this.linkFrom == node.descriptor && node.AvailableLinksCount > 0)
			{
				for (var i = 0; i < otherNodes.Count; i++)
				{
					if (node != otherNodes[i] && !node.linkedNodes.Contains(otherNodes[i]) && this.linkTo.Contains(otherNodes[i].descriptor) &&
					    otherNodes[i].AvailableLinksCount > 0 && GraphGenerator.GetNodeDistance(node, otherNodes[i]) <= 2)
					{
						return true;
					}
				}
			}

			return false;
		}

		private int ComputeRemainingAvailableLinks(List<GraphGenerator.GraphNode> otherNodes)
		{
			var output = 0;
			for (var i = 0; i < otherNodes.Count; i++)
			{
				output += otherNodes[i].AvailableLinksCount;
			}

			return output;
		}

		public override bool ApplyRule(GraphGenerator.GraphNode node, GraphGenerator.Graph graph, List<GraphGenerator.GraphNode> otherNodes)
		{
			base.ApplyRule(node, graph, otherNodes);
			var compatibleNodes = new List<GraphGenerator.GraphNode>();
			if (this.linkFrom == node.descriptor && node.AvailableLinksCount >= 1)
			{
				for (var i = 0; i < otherNodes.Count; i++)
				{
					if (node != otherNodes[i] && !node.linkedNodes.Contains(otherNodes[i]) && this.linkTo.Contains(otherNodes[i].descriptor)
					    && otherNodes[i].AvailableLinksCount > 0 && GraphGenerator.GetNodeDistance(node, otherNodes[i]) <= 2)
					{
						compatibleNodes.AddUniqueList(otherNodes[i]);
					}
				}
			}

			if (compatibleNodes.Count > 0)
			{
				// Draws from GraphGenerator.Instance.CurrentRandom instead of a passed generator,
				// so that instance must exist when this runs.
				var toChange = compatibleNodes[GraphGenerator.Instance.CurrentRandom.Next(0, compatibleNodes.Count)];
				node.linkedNodes.AddUniqueList(toChange);
				toChange.linkedNodes.AddUniqueList(node);
			}

			// Returns true even when no candidate was found and the graph is unchanged.
			return true;
		}
	}
}

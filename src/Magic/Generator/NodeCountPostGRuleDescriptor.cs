/*
 * Post-generation rule that pushes the count of one node type into the range minimumCount to
 * maximumCount. While the count is below the minimum it applies the grow rule, and while it is
 * above the maximum it applies the shrink rule. Each application goes to a random node that passes
 * that rule's checks, and the count is read from the graph again after each application.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = System.Random;

namespace Magic.Generator
{
	public class NodeCountPostGRuleDescriptor : PostGenerationRuleDescriptor
	{
		//fixer un minimum et maximum du nodes a avoir automatiquement res be to be alright
		public NodeDescriptor node;
		public int minimumCount;
		public int maximumCount;

		public SubstitutionRuleDescriptor ruleToApplyIfNotEnough;
		public SubstitutionRuleDescriptor ruleToApplyIfTooMany;

		public override bool OnApplyRule(GraphGenerator.Graph g, List<GraphGenerator.GraphNode> otherNodes, Random random)
		{
			var failed = false;
			var currentCount = GraphGenerator.GetNodeTypeCount(g, this.node);
			if (ruleToApplyIfNotEnough != null)
			{
				// failed becomes true when no node can take the rule, which ends the loop so it
				// cannot spin forever.
				while (currentCount < minimumCount && !failed)
				{
					failed = !this.ApplyRuleToPossibleNode(g, otherNodes, this.ruleToApplyIfNotEnough, random);
					currentCount = GraphGenerator.GetNodeTypeCount(g, this.node);
				}
			}
			// A failure in the first loop also skips this loop, and the method returns false.
			if (ruleToApplyIfTooMany != null)
			{
				while (currentCount > maximumCount && !failed)
				{
					failed = !this.ApplyRuleToPossibleNode(g, otherNodes, this.ruleToApplyIfTooMany, random);
					currentCount = GraphGenerator.GetNodeTypeCount(g, this.node);
				}
			}

			return !failed;
		}

		private bool ApplyRuleToPossibleNode(GraphGenerator.Graph g, List<GraphGenerator.GraphNode> otherNodes, SubstitutionRuleDescriptor ruleToApply, Random random)
		{
			// Candidates are the nodes of the rule's starting type, filtered in place; i-- keeps
			// the index on the element that slid into the removed slot.
			var allNodes = GraphGenerator.GetAllNodesOfType(g, ruleToApply.startingNode);
			for (var i = 0; i < allNodes.Count; i++)
			{
				// Sub-rules are checked against a new RuleToApply that carries only the rule
				// itself.
				if (!ruleToApply.CanNodeBeUsed(allNodes[i], otherNodes) || !ruleToApply.RespectAllSubRules(new GraphGenerator.RuleToApply { rule = ruleToApply }, g, otherNodes, allNodes[i]))
				{
					allNodes.RemoveAt(i);
					i--;
				}
			}

			if (allNodes.Count > 0)
			{
				// ApplyRule's own result is ignored; true here means only that some node
				// qualified.
				ruleToApply.ApplyRule(allNodes[random.Next(0, allNodes.Count)], g, otherNodes);
				return true;
			}

			return false;
		}
	}
}

/*
 * Base for graph rewrite rules: by default no node can be used and applying fails.
 * RespectAllSubRules is true only when every sub-rule's CanRuleBeApplied passes, and it stops at
 * the first failure; subRules must not be null, and an empty list passes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Magic.Generator
{
	public class RuleDescriptor : ScriptableObject
	{
		public List<SubRuleDescriptor> subRules;

		public virtual bool CanNodeBeUsed(GraphGenerator.GraphNode node, List<GraphGenerator.GraphNode> otherNodes)
		{
			return false;
		}

		public virtual bool ApplyRule(GraphGenerator.GraphNode node, GraphGenerator.Graph graph, List<GraphGenerator.GraphNode> otherNodes)
		{
			return false;
		}

		public bool RespectAllSubRules(GraphGenerator.RuleToApply rule, GraphGenerator.Graph graph, List<GraphGenerator.GraphNode> otherNodes, GraphGenerator.GraphNode node)
		{
			for (var i = 0; i < this.subRules.Count; i++)
			{
				if (!this.subRules[i].CanRuleBeApplied(rule, graph, otherNodes, node))
				{
					return false;
				}
			}

			return true;
		}
	}
}

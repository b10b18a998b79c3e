/*
 * Sub-rule that allows a rule only while RuleToApply.GetApplyCount is below maxRuleAppliedCount;
 * with a maximum of 0 or less it never allows the rule.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Magic.Generator
{
	public class LimitedCountSubRule : SubRuleDescriptor
	{
		public int maxRuleAppliedCount;

		public override bool CanRuleBeApplied(GraphGenerator.RuleToApply rule, GraphGenerator.Graph graph, List<GraphGenerator.GraphNode> otherNodes, GraphGenerator.GraphNode node)
		{
			return rule.GetApplyCount() < this.maxRuleAppliedCount;
		}

		public override void OnApplyRule(GraphGenerator.RuleToApply rule, GraphGenerator.GraphNode node, GraphGenerator.Graph graph, List<GraphGenerator.GraphNode> otherNodes)
		{
			base.OnApplyRule(rule, node, graph, otherNodes);
		}
	}
}

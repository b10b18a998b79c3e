/*
 * Base for extra conditions on a rule: the default CanRuleBeApplied refuses, so a plain instance
 * blocks its rule, and OnApplyRule does nothing.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Magic.Generator
{
	public class SubRuleDescriptor : ScriptableObject
	{
		public virtual bool CanRuleBeApplied(GraphGenerator.RuleToApply rule, GraphGenerator.Graph graph, List<GraphGenerator.GraphNode> otherNodes, GraphGenerator.GraphNode node)
		{
			return false;
		}

		public virtual void OnApplyRule(GraphGenerator.RuleToApply rule, GraphGenerator.GraphNode node, GraphGenerator.Graph graph, List<GraphGenerator.GraphNode> otherNodes)
		{
		}
	}
}

using System;
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;
using Random = System.Random;

namespace Magic.Generator
{
	public class LeafProcessPostGRuleDescriptor : PostGenerationRuleDescriptor
	{
		public NodeDescriptor nodeType;

		public List<GraphGenerator.RuleToApply> rules = new List<GraphGenerator.RuleToApply>();

		public override bool OnApplyRule(GraphGenerator.Graph g, List<GraphGenerator.GraphNode> otherNodes, Random random)
		{
			// The base call only returns true, so its result is ignored.
			base.OnApplyRule(g, otherNodes, random);
			bool failed = false;
			List<GraphGenerator.RuleToApply> possibleRulesForCurrentNode = new List<GraphGenerator.RuleToApply>();

			// Repeats until no leaf of nodeType is left, because applied rules can create new
			// leaves of that type, or until a pass meets a leaf that no rule can take; if no rule
			// ever turns a leaf into something else, this never ends.
			while (!failed)
			{
				possibleRulesForCurrentNode.Clear();
				var toChange = GraphGenerator.GetAllLeafOfType(g, this.nodeType);
				if (toChange.Count <= 0)
				{
					break;
				}

				for (var i = 0; i < toChange.Count; i++)
				{
					// Candidates are rebuilt per leaf, since sub-rules and link counts change
					// after each application.
					possibleRulesForCurrentNode.Clear();
					var totalChance = 0f;
					for (var j = 0; j < this.rules.Count; j++)
					{
						if (this.rules[j].rule.RespectAllSubRules(this.rules[j], g, otherNodes, toChange[i]) && this.rules[j].rule.CanNodeBeUsed(toChange[i], otherNodes))
						{
							possibleRulesForCurrentNode.AddUniqueList(this.rules[j]);
							totalChance += this.rules[j].ChanceToBeChosen;
						}
					}

					// A leaf that no rule can take is left as it is, and the rule fails.
					if (possibleRulesForCurrentNode.Count <= 0)
					{
						failed = true;
						continue;
					}

					// Weighted pick: with weights 1 and 3 the total is 4, a draw of 2.5 passes 1
					// and lands under 4, so index 1 is chosen.
					var chosenValue = GraphGenerator.NextFloat(random) * totalChance;
					var currentCumSum = 0f;
					// If the draw reaches no bucket, index 0 is the fallback.
					var chosenIndex = 0;
					for (var j = 0; j < possibleRulesForCurrentNode.Count; j++)
					{
						currentCumSum += possibleRulesForCurrentNode[j].ChanceToBeChosen;
						if (chosenValue < currentCumSum)
						{
							chosenIndex = j;
							break;
						}
					}

					possibleRulesForCurrentNode[chosenIndex].rule.ApplyRule(toChange[i], g, otherNodes);
				}
			}

			// false means some leaf had no rule to apply.
			return !failed;
		}
	}
}

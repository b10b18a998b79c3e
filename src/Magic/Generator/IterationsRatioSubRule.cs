/*
 * Lets a rule apply only during a chosen share of the growth phase, measured as IterationsDone
 * over iterationCount on the GraphGenerator instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Magic.Generator
{
    [CreateAssetMenu(
        menuName = "Magic/Generator/Rule/SubRule/Iteration Ratio Sub Rule", order = 1000)]
    public class IterationsRatioSubRule : SubRuleDescriptor
    {

        [Range(0,1)]
        public float minIterationsRatio;
        [Range(0,1)]
        public float maxIterationsRatio=1;
        public override bool CanRuleBeApplied(GraphGenerator.RuleToApply rule, GraphGenerator.Graph graph,
            List<GraphGenerator.GraphNode> otherNodes, GraphGenerator.GraphNode node)
        {

            // 3 of 10 iterations gives 0.3, which passes with a minimum of 0.2 and a maximum of
            // 0.5; both ends are inclusive. With iterationCount 0 the ratio is 0/0, which is NaN,
            // so both comparisons fail.
            float currentIterationRatio =   GraphGenerator.Instance.IterationsDone / (float) GraphGenerator.Instance.iterationCount;
            return (currentIterationRatio >= minIterationsRatio)&&(currentIterationRatio<=maxIterationsRatio);

        }

        public override void OnApplyRule(GraphGenerator.RuleToApply rule, GraphGenerator.GraphNode node, GraphGenerator.Graph graph,
            List<GraphGenerator.GraphNode> otherNodes)
        {
            
            
            base.OnApplyRule(rule, node, graph,otherNodes);

        }
    }
}

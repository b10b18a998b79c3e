/*
 * Holds the inputs for graph generation: a starting node, the node descriptors allowed with their
 * selection chances, the rules to apply and the post-generation rules.
 */
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Magic.Generator
{
    public class GraphDescriptor : SerializedScriptableObject
    {
        [Space(35)] public NodeDescriptor initialNode;

        [Space(35)] public List<GraphGenerator.NodeToUse> allNodesToUse = new List<GraphGenerator.NodeToUse>();

        [Space(35)] public List<GraphGenerator.RuleToApply> allRules = new List<GraphGenerator.RuleToApply>();

        [Space(10)] public List<PostGenerationRuleDescriptor> postGenerationRules = new List<PostGenerationRuleDescriptor>();

        /// <summary>
        /// Returns the chance of the first entry whose descriptor equals the node's descriptor, or
        /// 0 when no entry matches.
        /// </summary>
        public float GetChanceToBeChosen(GraphGenerator.GraphNode node)
        {
            for (int i = 0; i < allNodesToUse.Count; i++)
            {
                if (allNodesToUse[i].node == node.descriptor)
                {
                    return allNodesToUse[i].ChanceToBeChosen;
                }
            }

            return 0;
        }
    }
}

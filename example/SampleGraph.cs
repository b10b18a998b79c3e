/*
 * Builds a GraphDescriptor for GraphGenerator from five node kinds with link limits, three
 * substitution rules used while the graph grows, and three post-generation rules listed in the
 * order treasure count, boss, secret. Rule creates each rule or sub-rule asset. Substitution wraps
 * one as a SubstitutionRuleDescriptor with a starting node, result nodes, a depth or breadth mode
 * and at most one sub-rule. Every call creates new assets, so two builds share no objects.
 */
using System.Collections.Generic;
using Magic.Generator;
using UnityEngine;
using static Example.AssetBuilder;

namespace Example
{
    /// <summary>
    /// The sample graph descriptor: rooms grow from the start in chains, then in fans, and then get a
    /// treasure, a boss and a secret.
    /// </summary>
    public static class SampleGraph
    {
        public static GraphDescriptor Build()
        {
            // The second argument is maxPossibleLinks: start, boss and secret take one link,
            // treasure two and ordinary rooms three.
            NodeDescriptor start = Node("Start", 1);
            NodeDescriptor room = Node("Room", 3);
            NodeDescriptor treasure = Node("Treasure", 2);
            NodeDescriptor boss = Node("Boss", 1);
            NodeDescriptor secret = Node("Secret", 1);

            // These sub-rules limit when a rule may fire. once allows one application, afterStart
            // lists Room as its needed node, nearStart keeps within distance 4 of the Start node,
            // and lateOnly needs an iterations ratio of at least 0.5.
            LimitedCountSubRule once = Rule<LimitedCountSubRule>();
            once.maxRuleAppliedCount = 1;
            NodeDependencySubRule afterStart = Rule<NodeDependencySubRule>();
            afterStart.neededNodes = new List<NodeDescriptor> { room };
            DistanceToNodeSubRule nearStart = Rule<DistanceToNodeSubRule>();
            nearStart.nodeType = start;
            nearStart.maxDistanceToNode = 4;
            IterationsRatioSubRule lateOnly = Rule<IterationsRatioSubRule>();
            lateOnly.minIterationsRatio = 0.5f;

            GraphDescriptor descriptor = ScriptableObject.CreateInstance<GraphDescriptor>();
            descriptor.initialNode = start;
            descriptor.allNodesToUse.Add(new GraphGenerator.NodeToUse { node = start });
            descriptor.allNodesToUse.Add(new GraphGenerator.NodeToUse { node = room, ChanceToBeChosen = 3 });
            descriptor.allRules.Add(new GraphGenerator.RuleToApply { rule = Substitution(start, SubstitutionRuleDescriptor.DepthOrBreadth.Depth, once, start, room) });
            // Only the chain rule sets ChanceToBeChosen, to 2. The fan rule alone carries two
            // sub-rules, afterStart from Substitution and lateOnly added after.
            descriptor.allRules.Add(new GraphGenerator.RuleToApply { rule = Substitution(room, SubstitutionRuleDescriptor.DepthOrBreadth.Depth, nearStart, room, room, room), ChanceToBeChosen = 2 });
            SubstitutionRuleDescriptor fan = Substitution(room, SubstitutionRuleDescriptor.DepthOrBreadth.Breadth, afterStart, room, room, room);
            fan.subRules.Add(lateOnly);
            descriptor.allRules.Add(new GraphGenerator.RuleToApply { rule = fan });

            NodeCountPostGRuleDescriptor treasureCount = Rule<NodeCountPostGRuleDescriptor>();
            treasureCount.node = treasure;
            treasureCount.minimumCount = 1;
            treasureCount.maximumCount = 1;
            // When too few treasures exist, this substitution turns a room into a room and a
            // treasure. Its sub-rule argument is null, so Substitution adds none.
            treasureCount.ruleToApplyIfNotEnough = Substitution(room, SubstitutionRuleDescriptor.DepthOrBreadth.Breadth, null, room, treasure);
            EnsureNodePostGRuleDescriptor ensureBoss = Rule<EnsureNodePostGRuleDescriptor>();
            ensureBoss.nodeToHave = boss;
            ensureBoss.replaceableNodes = new List<NodeDescriptor> { room };
            AddNodesPostGRuleDescriptor addSecret = Rule<AddNodesPostGRuleDescriptor>();
            // A secret is added only at path endings and at most once, by replacing a treasure
            // with a treasure and a secret.
            addSecret.onlyPathEndings = true;
            addSecret.maxNodeToHaveCount = 1;
            addSecret.rulesToApply = new List<SubstitutionRuleDescriptor> { Substitution(treasure, SubstitutionRuleDescriptor.DepthOrBreadth.Depth, null, treasure, secret) };
            descriptor.postGenerationRules.AddRange(new PostGenerationRuleDescriptor[] { treasureCount, ensureBoss, addSecret });
            return descriptor;
        }

        /// <summary>
        /// A rule or sub-rule asset named after its type.
        /// </summary>
        public static T Rule<T>() where T : ScriptableObject
        {
            T rule = ScriptableObject.CreateInstance<T>();
            rule.name = typeof(T).Name;
            return rule;
        }

        /// <summary>
        /// A substitution of startingNode by the result nodes, the first taking its place.
        /// </summary>
        public static SubstitutionRuleDescriptor Substitution(NodeDescriptor startingNode, SubstitutionRuleDescriptor.DepthOrBreadth depthOrBreadth,
            SubRuleDescriptor subRule, params NodeDescriptor[] resultNodes)
        {
            SubstitutionRuleDescriptor rule = Rule<SubstitutionRuleDescriptor>();
            // The name set by Rule is replaced with the starting node, To, the result names joined
            // with no separator, then the mode. Substitution(start, Depth, once, start, room) is
            // named StartToStartRoomDepth.
            rule.name = startingNode.name + "To" + string.Concat(System.Array.ConvertAll(resultNodes, node => node.name)) + depthOrBreadth;
            rule.startingNode = startingNode;
            rule.dOrB = depthOrBreadth;
            rule.resultNodes = new List<NodeDescriptor>(resultNodes);
            // Post-generation substitutions pass null here, and no sub-rule is added for them.
            if (subRule != null)
            {
                rule.subRules.Add(subRule);
            }

            return rule;
        }
    }
}

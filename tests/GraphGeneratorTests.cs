/*
 * Grows graphs from hand-built descriptors and checks their shape. Descriptor wraps nodes and
 * rules into a GraphDescriptor whose first node is the start. Grow runs a generator from
 * TestHost.Fresh on it with a given iteration count, seed and try limit, and Nodes and Names read
 * the result back. Each test therefore only sets up nodes and rules, then asserts on the graph.
 * The tests cover substitution in depth and in breadth, count limits, linking and removing nodes,
 * the post-generation rules, and the retries after a failed generation.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using Magic.Generator;
using UnityEngine;
using Xunit;
using static Example.AssetBuilder;
using static Example.SampleGraph;
using DepthOrBreadth = Magic.Generator.SubstitutionRuleDescriptor.DepthOrBreadth;
using GraphNode = Magic.Generator.GraphGenerator.GraphNode;

namespace Generator.Tests
{
    public class GraphGeneratorTests
    {
        /// <summary>
        /// A sub-rule that counts how often it is asked, and never lets its rule apply.
        /// </summary>
        public class CountingSubRule : SubRuleDescriptor
        {
            /// <summary>
            /// Never reset, so a test that keeps one instance across several generations sees the
            /// sum of all checks.
            /// </summary>
            public int calls;

            public override bool CanRuleBeApplied(GraphGenerator.RuleToApply rule, GraphGenerator.Graph graph, List<GraphNode> otherNodes, GraphNode node)
            {
                calls++;
                return false;
            }
        }

        /// <summary>
        /// The first node becomes initialNode, so nodes must not be empty. Every node and rule is
        /// wrapped with the other fields of NodeToUse and RuleToApply left at their defaults.
        /// </summary>
        private static GraphDescriptor Descriptor(NodeDescriptor[] nodes, params RuleDescriptor[] rules)
        {
            GraphDescriptor descriptor = ScriptableObject.CreateInstance<GraphDescriptor>();
            descriptor.initialNode = nodes[0];
            descriptor.allNodesToUse.AddRange(nodes.Select(node => new GraphGenerator.NodeToUse { node = node }));
            descriptor.allRules.AddRange(rules.Select(rule => new GraphGenerator.RuleToApply { rule = rule }));
            return descriptor;
        }

        /// <summary>
        /// Sets the static Application.isPlaying on every call and hands all settings to a
        /// generator from TestHost.Fresh before generating. By default the seed is 1 and up to 10
        /// tries are allowed.
        /// </summary>
        private static GeneratedGraph Grow(GraphDescriptor descriptor, int iterations, int seed = 1, int maxTries = 10)
        {
            Application.isPlaying = true;
            GraphGenerator generator = TestHost.Fresh<GraphGenerator>();
            generator.linkedDescriptor = descriptor;
            generator.iterationCount = iterations;
            generator.seed = seed;
            generator.maxGraphGenerationTries = maxTries;
            return generator.GenerateGraph();
        }

        private static List<GraphNode> Nodes(GeneratedGraph generated)
        {
            // The tests take the first node of this list as the start node, and the sample test
            // asserts that it is.
            return GraphGenerator.GetAllNodes(generated.graph);
        }

        private static string[] Names(IEnumerable<GraphNode> nodes)
        {
            return nodes.Select(node => node.descriptor.name).ToArray();
        }

        private static LimitedCountSubRule Limit(int count)
        {
            // Caps how many times the rule it guards may be applied.
            LimitedCountSubRule limit = Rule<LimitedCountSubRule>();
            limit.maxRuleAppliedCount = count;
            return limit;
        }

        [Fact]
        public void SampleGrowsToTheIterationCountWithItsPostRules()
        {
            // Seven iterations with seed 1000. The fixed seed is what makes the exact node count
            // below repeatable.
            GeneratedGraph generated = Grow(SampleGraph.Build(), 7, 1000);

            List<GraphNode> nodes = Nodes(generated);
            Assert.Equal((7, 1000), (generated.additionnalData.totalIteration, generated.additionnalData.seed));
            Assert.Equal("Start", nodes[0].descriptor.name);
            Assert.Equal(16, nodes.Count);
            Assert.Single(nodes, node => node.descriptor.name == "Boss");
            Assert.Single(nodes, node => node.descriptor.name == "Treasure");
            // No node may use more links than its descriptor allows.
            Assert.All(nodes, node => Assert.InRange(node.AvailableLinksCount, 0, node.descriptor.maxPossibleLinks));
            // Links must be two-way: each neighbour lists the node back.
            Assert.All(nodes, node => Assert.All(node.linkedNodes, other => Assert.Contains(node, other.linkedNodes)));
        }

        [Fact]
        public void SubstitutionInDepthMakesAChainAndInBreadthAFan()
        {
            NodeDescriptor hub = Node("Hub");
            NodeDescriptor a = Node("A");
            NodeDescriptor b = Node("B");

            // Substitution takes the node to match, the mode, a sub-rule, then the nodes that
            // replace it. In depth, Hub, A and B form the chain Hub–A–B, so the root sees only A,
            // and A sees Hub and B. In breadth, A and B both hang off Hub.
            GraphNode depthRoot = Nodes(Grow(Descriptor(new[] { hub }, Substitution(hub, DepthOrBreadth.Depth, Limit(1), hub, a, b)), 1))[0];
            GraphNode breadthRoot = Nodes(Grow(Descriptor(new[] { hub }, Substitution(hub, DepthOrBreadth.Breadth, Limit(1), hub, a, b)), 1))[0];

            Assert.Equal(new[] { "A" }, Names(depthRoot.linkedNodes));
            Assert.Equal(new[] { "Hub", "B" }, Names(depthRoot.linkedNodes[0].linkedNodes));
            Assert.Equal(new[] { "A", "B" }, Names(breadthRoot.linkedNodes));
        }

        [Fact]
        public void DepthOnAFullNodeIsRefusedWhenTheChainCannotReachTheDetachedNeighbour()
        {
            NodeDescriptor hub = Node("Hub");
            // Leaf allows one link, already taken by Hub. OneLink allows one link too, so a chain
            // Big–OneLink–End cannot carry that link through to End. The expected graph is Hub and
            // Leaf, unchanged.
            NodeDescriptor leaf = Node("Leaf", 1);
            AddNodesPostGRuleDescriptor addChain = Rule<AddNodesPostGRuleDescriptor>();
            addChain.onlyPathEndings = true;
            addChain.maxNodeToHaveCount = 1;
            addChain.rulesToApply = new List<SubstitutionRuleDescriptor> { Substitution(leaf, DepthOrBreadth.Depth, null, Node("Big"), Node("OneLink", 1), Node("End", 2)) };
            GraphDescriptor descriptor = Descriptor(new[] { hub }, Substitution(hub, DepthOrBreadth.Breadth, Limit(1), hub, leaf));
            descriptor.postGenerationRules.Add(addChain);

            Assert.Equal(new[] { "Hub", "Leaf" }, Names(Nodes(Grow(descriptor, 1))));
        }

        [Fact]
        public void LimitedCountSubRuleStopsItsRule()
        {
            NodeDescriptor hub = Node("Hub", 10);

            // Five iterations are asked for, but the limit stops the rule after two. Each
            // application adds one Hub beside the matched one, so 1 + 2 = 3 nodes.
            GeneratedGraph generated = Grow(Descriptor(new[] { hub }, Substitution(hub, DepthOrBreadth.Breadth, Limit(2), hub, hub)), 5);

            Assert.Equal(2, generated.additionnalData.totalIteration);
            Assert.Equal(3, Nodes(generated).Count);
        }

        [Fact]
        public void LinkExistingClosesALoopWithinDistanceTwo()
        {
            NodeDescriptor hub = Node("Hub", 3);
            NodeDescriptor room = Node("Room", 3);
            LinkExistingNodeRuleDescriptor loop = Rule<LinkExistingNodeRuleDescriptor>();
            loop.linkFrom = room;
            loop.linkTo = new List<NodeDescriptor> { room };

            // The first iteration gives Hub two Rooms. The substitution is then used up, so the
            // second iteration can only link one Room to the other, which sits two steps away
            // through Hub.
            GeneratedGraph generated = Grow(Descriptor(new[] { hub, room }, Substitution(hub, DepthOrBreadth.Breadth, Limit(1), hub, room, room), loop), 2);

            List<GraphNode> rooms = Nodes(generated).Where(node => node.descriptor == room).ToList();
            Assert.Equal(2, rooms.Count);
            Assert.Contains(rooms[1], rooms[0].linkedNodes);
            Assert.Contains(rooms[0], rooms[1].linkedNodes);
        }

        [Fact]
        public void RemoveNodeCutsEveryLinkToTheNode()
        {
            NodeDescriptor hub = Node("Hub");
            NodeDescriptor doomed = Node("Doomed", 2);
            NodeDescriptor keep = Node("Keep", 2);
            RemoveNodeRuleDescriptor remove = Rule<RemoveNodeRuleDescriptor>();
            remove.toRemoveType = doomed;

            // Iteration one hangs Doomed and Keep off Hub, and iteration two removes Doomed. No
            // trace of it may stay, including in Hub's links.
            GeneratedGraph generated = Grow(Descriptor(new[] { hub, doomed, keep }, Substitution(hub, DepthOrBreadth.Breadth, Limit(1), hub, doomed, keep), remove), 2);

            Assert.Equal(new[] { "Hub", "Keep" }, Names(Nodes(generated)));
        }

        [Fact]
        public void NodeCountPostRuleReachesItsMinimum()
        {
            NodeDescriptor hub = Node("Hub");
            NodeDescriptor gem = Node("Gem", 1);
            NodeCountPostGRuleDescriptor count = Rule<NodeCountPostGRuleDescriptor>();
            count.node = gem;
            count.minimumCount = 3;
            count.maximumCount = 3;
            count.ruleToApplyIfNotEnough = Substitution(hub, DepthOrBreadth.Breadth, null, hub, gem);
            GraphDescriptor descriptor = Descriptor(new[] { hub });
            descriptor.postGenerationRules.Add(count);

            // Zero iterations, so only the post rule acts. It keeps hanging a Gem off Hub until
            // there are three.
            Assert.Equal(3, Nodes(Grow(descriptor, 0)).Count(node => node.descriptor == gem));
        }

        [Fact]
        public void LeafProcessFailsOnALeafNoRuleTakesAndTheNextPostRuleStillRuns()
        {
            NodeDescriptor hub = Node("Hub");
            NodeDescriptor leaf = Node("Leaf");
            NodeDescriptor gem = Node("Gem", 1);
            LeafProcessPostGRuleDescriptor leaves = Rule<LeafProcessPostGRuleDescriptor>();
            leaves.nodeType = leaf;
            // CountingSubRule always refuses, so no rule can take the Leaf and the leaf process is
            // expected to fail.
            leaves.rules.Add(new GraphGenerator.RuleToApply { rule = Substitution(leaf, DepthOrBreadth.Breadth, Rule<CountingSubRule>(), gem) });
            NodeCountPostGRuleDescriptor gems = Rule<NodeCountPostGRuleDescriptor>();
            gems.node = gem;
            gems.minimumCount = 1;
            gems.ruleToApplyIfNotEnough = Substitution(hub, DepthOrBreadth.Breadth, null, hub, gem);
            GraphDescriptor descriptor = Descriptor(new[] { hub }, Substitution(hub, DepthOrBreadth.Breadth, Limit(1), hub, leaf));
            descriptor.postGenerationRules.AddRange(new PostGenerationRuleDescriptor[] { leaves, gems });

            List<GraphNode> nodes = null;
            // The lambda sets nodes, and CaptureErrors returns the error text logged meanwhile.
            string errors = TestHost.CaptureErrors(() => nodes = Nodes(Grow(descriptor, 1)));

            // Although the leaf process failed, the Gem rule still ran afterwards, and the Leaf
            // stayed in place.
            Assert.Equal(new[] { "Hub", "Leaf", "Gem" }, Names(nodes));
            Assert.Contains("PostGenRuleFailed : LeafProcessPostGRuleDescriptor", errors);
        }

        [Fact]
        public void NoApplicableRuleFailsAndRetriesUpToMaxTries()
        {
            NodeDescriptor hub = Node("Hub");
            CountingSubRule never = Rule<CountingSubRule>();
            SubstitutionRuleDescriptor rule = Substitution(hub, DepthOrBreadth.Breadth, never, hub, hub);

            // The blocking sub-rule is expected to be asked once per try, so four tries give
            // exactly four calls.
            Grow(Descriptor(new[] { hub }, rule), 3, maxTries: 4);
            Assert.Equal(4, never.calls);

            // Runs the generator Grow set up once more, through the static Instance, with the same
            // settings. Because calls is never reset, four more failed tries bring the total to 8.
            GraphGenerator.Instance.GenerateGraph();
            Assert.Equal(8, never.calls);
        }

        [Fact]
        public void EnsureNodeAndAddNodesCanPickTheLastCandidate()
        {
            NodeDescriptor hub = Node("Hub");
            NodeDescriptor leaf = Node("Leaf", 2);
            NodeDescriptor boss = Node("Boss", 1);
            NodeCountPostGRuleDescriptor twoLeaves = Rule<NodeCountPostGRuleDescriptor>();
            twoLeaves.node = leaf;
            twoLeaves.minimumCount = 2;
            twoLeaves.ruleToApplyIfNotEnough = Substitution(hub, DepthOrBreadth.Breadth, null, hub, leaf);
            EnsureNodePostGRuleDescriptor ensureBoss = Rule<EnsureNodePostGRuleDescriptor>();
            ensureBoss.nodeToHave = boss;
            ensureBoss.replaceableNodes = new List<NodeDescriptor> { leaf };
            AddNodesPostGRuleDescriptor addTail = Rule<AddNodesPostGRuleDescriptor>();
            addTail.onlyPathEndings = true;
            addTail.maxNodeToHaveCount = 1;
            addTail.rulesToApply = new List<SubstitutionRuleDescriptor> { Substitution(leaf, DepthOrBreadth.Depth, null, leaf, Node("Tail")) };

            HashSet<int> bossPlaces = new HashSet<int>();
            HashSet<int> tailPlaces = new HashSet<int>();
            // The same rule objects are reused for every seed, but each seed gets a new
            // descriptor.
            for (int seed = 1; seed <= 20; seed++)
            {
                GraphDescriptor descriptor = Descriptor(new[] { hub });
                descriptor.postGenerationRules.AddRange(new PostGenerationRuleDescriptor[] { twoLeaves, ensureBoss });
                // Two Leaves hang off Hub, and one is swapped for Boss. FindIndex gives Boss's
                // place among Hub's links, or -1 if there is none, which would break the set check
                // below.
                bossPlaces.Add(Nodes(Grow(descriptor, 0, seed))[0].linkedNodes.FindIndex(node => node.descriptor == boss));

                descriptor.postGenerationRules.Remove(ensureBoss);
                descriptor.postGenerationRules.Add(addTail);
                // The Leaf that got a Tail is the one with two links, to Hub and to Tail.
                tailPlaces.Add(Nodes(Grow(descriptor, 0, seed))[0].linkedNodes.FindIndex(node => node.LinkedNodesCount == 2));
            }

            // Over 20 seeds, both places must occur, so the last of the two candidates can be
            // chosen as well as the first.
            Assert.Equal(new HashSet<int> { 0, 1 }, bossPlaces);
            Assert.Equal(new HashSet<int> { 0, 1 }, tailPlaces);
        }
    }
}

/*
 * Base for post-generation graph rules; the default OnApplyRule leaves the graph unchanged and
 * returns true.
 */
using System;
using System.Collections.Generic;
using Magic.Helpers;
using UnityEngine;
using Random = System.Random;

namespace Magic.Generator
{
	public class PostGenerationRuleDescriptor : ScriptableObject
	{
		public virtual bool OnApplyRule(GraphGenerator.Graph g, List<GraphGenerator.GraphNode> otherNodes, Random random)
		{
			return true;
		}
	}
}

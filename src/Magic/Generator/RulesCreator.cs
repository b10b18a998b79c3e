/*
 * Singleton holding editor state for three families of rule assets: normal rules, sub rules and
 * post-generation rules. Each family has an enum choosing the kind to create, a folder, a name for
 * the next asset, the last asset created and a list of all of them.
 */
using Sirenix.Serialization;
using System.Collections.Generic;
using Logger = Magic.Logger.Logger;

namespace Magic.Generator
{
    public class RulesCreator : SingletonScriptableObject<RulesCreator>
    {
        #region Normal Rules
        public NormalRuleTypes newRuleType;
        public string rulesFolder;
        /// <summary>
        /// Because of NonSerialized, the pending name is not saved with the asset and is lost when
        /// the asset reloads.
        /// </summary>
        [System.NonSerialized]
        public string newRuleName;
        public RuleDescriptor lastCreatedRule;

        public List<NormalRuleDescriptor> allRules = new List<NormalRuleDescriptor>();

        public enum NormalRuleTypes
        {
            SubstitutionRuleDescriptor,
            LinkExistingNodeRuleDescriptor,
            RemoveNodeRuleDescriptor,
        }

        #endregion

        #region Sub Rules

        public SubRuleTypes newSubRuleType;
        public string subRulesFolder;
        /// <summary>
        /// Like newRuleName, this name is not saved with the asset.
        /// </summary>
        [System.NonSerialized]
        public string newSubRuleName;
        public SubRuleDescriptor lastCreatedSubRule;

        public List<SubRuleDescriptor> allSubRules = new List<SubRuleDescriptor>();
        public enum SubRuleTypes
        {
            NodeDependencySubRule,
            LimitedCountSubRule,
            DistanceToNodeSubRule,
            IterationsRatioSubRule
        }

        #endregion

        #region PostG Rules

        public PostGenerationRuleTypes newPostGRuleType;
        public string postGRulesFolder;
        /// <summary>
        /// Like newRuleName, this name is not saved with the asset.
        /// </summary>
        [System.NonSerialized]
        public string newPostGRuleName;
        public PostGenerationRuleDescriptor lastCreatedPostGRule;

        public List<PostGenerationRuleDescriptor> allPostGRules = new List<PostGenerationRuleDescriptor>();

        public enum PostGenerationRuleTypes
        {
            NodeCountPostGRuleDescriptor,
            LeafProcessPostGRuleDescriptor
        }

        #endregion

    }
}

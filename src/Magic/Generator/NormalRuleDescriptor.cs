/*
 * Subclass of RuleDescriptor that adds no members of its own.
 */
namespace Magic.Generator
{
	public class NormalRuleDescriptor : RuleDescriptor
	{
	}
}

using System.Linq;

namespace Octopus.Variables
{
    public partial class ScopeScenario
    {
        /// <summary>
        /// Any other field matches when the rule and the scenario share at least one value,
        /// compared ordinally; an empty scenario value matches nothing.
        /// </summary>
        static bool IsDefaultMatched(ScopeValue ruleValue, ScopeValue scenarioValue)
        {
            return ruleValue.Any(scenarioValue.Contains);
        }
    }
}

/*
 * Decides whether a variable's scope rules fit a scenario, which is itself a ScopeSpecification of
 * field values. Both public checks walk every rule field and stop at the first mismatch. Each
 * field goes through IsMatched, which chooses role overlap, tenant tag testing or the default
 * comparison. Excludes tests only the fields the scenario sets, while AppliesTo also tests absent
 * fields against an empty value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Octopus.Server.MessageContracts.Extensions;
using Octopus.Server.MessageContracts.Features.TagSets;

namespace Octopus.Variables
{
    public partial class ScopeScenario
    {
        private readonly ScopeSpecification scenario;

        public ScopeScenario(ScopeSpecification scenario)
        {
            // A null specification becomes an empty one, so neither check needs to guard against a
            // missing scenario.
            this.scenario = scenario ?? new ScopeSpecification();
        }
        
        public ScopeScenario(ScopeSpecificationBuilder scenario) : this(scenario?.Build()) {}

        /// <summary>
        /// Does the scope specification completely exclude this scenario?
        /// </summary>
        public bool Excludes(ScopeSpecification scope, BaseTagTesterFactory tagTesterFactory)
        {
            // For example, rules {Role: web} checked against an empty scenario never reach
            // IsMatched, so the scenario is not excluded even though AppliesTo would reject it.
            foreach (var scopeValue in scope)
            {
                if (scenario.TryGetValue(scopeValue.Key, out var scenarioValue))
                {
                    if (scenarioValue is not null)
                    {
                        if (!IsMatched(scopeValue, scenarioValue, tagTesterFactory))
                        {
                            return true;
                        }
                    }

                }

            }

            return false;
        }

        private ScopeValue GetScenarioValue(ScopeField scopeField)
        {
            if (!scenario.ContainsKey(scopeField))
            {
                // A missing field yields an empty value rather than null, and AppliesTo still
                // matches it against the rule. For roles, an empty value overlaps nothing and so
                // fails.
                return new ScopeValue(Array.Empty<string>());
            }
            
            return scenario[scopeField];
        }

        /// <summary>
        /// Are all rules satisfied by this scenario?
        /// ie. could this scenario actually exist within the rules of the scope
        /// </summary>
        public bool AppliesTo(ScopeSpecification scope, BaseTagTesterFactory tagTesterFactory)
        {
            foreach (var scopeValue in scope)
            {
                var ourValueForScopeField = GetScenarioValue(scopeValue.Key);
                
                if (ourValueForScopeField is not null)
                {
                    if (!IsMatched(scopeValue, ourValueForScopeField, tagTesterFactory))
                    {
                        // Stop processing this scope field as we've got a mismatch
                        return false;
                    }
                }
            }

            return true;
        }

        bool IsMatched(KeyValuePair<ScopeField, ScopeValue> rule, ScopeValue scenarioValue, BaseTagTesterFactory tagTesterFactory)
        {
            switch (rule.Key)
            {
                case ScopeField.Role:
                case ScopeField.TargetRole:
                    // Role and TargetRole pass when the rule and the scenario share at least one
                    // role. For example, rule {web, db} matches scenario {db}, but rule {web} does
                    // not.
                    return IsTargetRoleMatched(rule.Value, scenarioValue);
                case ScopeField.TenantTag:
                    return IsTenantTagMatched(rule.Value, scenarioValue, tagTesterFactory);
                default:
                    return IsDefaultMatched(rule.Value, scenarioValue);
            }
        }

        static bool IsTenantTagMatched(ScopeValue ruleValue, ScopeValue scenarioValue,
            BaseTagTesterFactory tagTesterFactory)
        {
            var scopeTagIdsOrNames = ruleValue.Select(v => v.ToTagCanonicalIdOrName()).ToReferenceCollection();
            var scenarioTagIdsOrNames = scenarioValue.Select(v => v.ToTagCanonicalIdOrName()).ToReferenceCollection();

            // The scenario's tags become the tester's available tags, and the scope's tags are the
            // rules checked against them, so the two arguments cannot be swapped.
            var tenantTagTester = tagTesterFactory.For(scenarioTagIdsOrNames);
            return tenantTagTester.AreRulesSatisfied(scopeTagIdsOrNames);
        }

        static bool IsTargetRoleMatched(ScopeValue ruleValue, ScopeValue scenarioValue)
        {
            var ruleRoles = ruleValue.ToReferenceCollection();
            var scenarioRoles = scenarioValue.ToReferenceCollection();
            return ruleRoles.Overlaps(scenarioRoles);
        }
    }
}
